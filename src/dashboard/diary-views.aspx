<%@ Page Title="Sdílení deníku" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" CodeBehind="diary-views.aspx.cs" Inherits="Stavebni_Denik.dashboard.diary_views" %>
<asp:Content ContentPlaceHolderID="BodyPlaceHolder" runat="server">
    <h1>Sdílení deníku</h1>
    <%= DiaryViewsHtml() %>
    <p><a href="/dashboard/diary-views-add.aspx?id=<%= pageDiary.ID %>">Přidat osobu</a></p>
    <p><a href="/dashboard/diary.aspx?id=<%= pageDiary.ID %>">Zpět do deníku</a></p>
</asp:Content>
