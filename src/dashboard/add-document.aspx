<%@ Page Title="Přidat dokument" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" CodeBehind="add-document.aspx.cs" Inherits="Stavebni_Denik.dashboard.add_document" %>
<asp:Content ContentPlaceHolderID="BodyPlaceHolder" runat="server">
    <h1>Přidat dokument</h1>
    <p><a href="/dashboard/diary.aspx?id=<%= pageDiary.ID %>"><%: pageDiary.Name %></a></p>
    <form id="AddForm" runat="server">
        <sd:Message ID="Message" runat="server" />
        <label>Dokument/doklad <asp:TextBox ID="Document" runat="server" /></label>
        <asp:Button ID="AddDocument" runat="server" Text="Přidat" OnClick="AddDocument_Click" />
    </form>
</asp:Content>
