<%@ Page Title="Export deníku" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" CodeBehind="export-diary.aspx.cs" Inherits="Stavebni_Denik.dashboard.export_diary" %>
<asp:Content ContentPlaceHolderID="BodyPlaceHolder" runat="server">
    <h1>Export stavebního deníku</h1>
    <p><a href="/dashboard/diary.aspx?id=<%= pageDiary.ID %>"><%: pageDiary.Name %></a></p>
    <sd:Message ID="Message" runat="server" />
    <form method="post" enctype="multipart/form-data" action="/dashboard/export-diary.ashx?id=<%= pageDiary.ID %>">
        <label>Certifikát (.pfx) <input type="file" name="certificate" /></label>
        <label>Heslo k privátnímu klíči <input type="password" name="password" /></label>
        <input type="submit" value="Podepsat a exportovat do PDF" />
    </form>
</asp:Content>
