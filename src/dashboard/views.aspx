<%@ Page Title="Sdílené deníky" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" CodeBehind="views.aspx.cs" Inherits="Stavebni_Denik.dashboard.views" %>
<asp:Content ContentPlaceHolderID="BodyPlaceHolder" runat="server">
    <h1>Sdílené deníky</h1>
    <%= ViewsHtml() %>
</asp:Content>
