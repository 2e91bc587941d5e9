<%@ Page Title="Moje deníky" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" CodeBehind="diaries.aspx.cs" Inherits="Stavebni_Denik.dashboard.diaries" %>
<asp:Content ContentPlaceHolderID="BodyPlaceHolder" runat="server">
    <h1>Otevřené stavební deníky</h1>
    <%= DiariesHtml(true) %>
    <p><a class="button" href="/dashboard/new_diary.aspx">Založit nový stavební deník</a></p>
    <h1>Uzavřené stavební deníky</h1>
    <%= DiariesHtml(false) %>
</asp:Content>
