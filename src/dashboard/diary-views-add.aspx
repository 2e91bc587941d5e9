<%@ Page Title="Přidat náhled" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" CodeBehind="diary-views-add.aspx.cs" Inherits="Stavebni_Denik.dashboard.diary_views_add" %>
<asp:Content ContentPlaceHolderID="BodyPlaceHolder" runat="server">
    <h1>Přidat náhled do deníku</h1>
    <form runat="server">
        <sd:Message ID="Message" runat="server" />
        <label>Jméno nebo příjmení <asp:TextBox ID="SearchQuery" runat="server" /></label>
        <asp:Button ID="SearchSubmit" runat="server" Text="Hledat" OnClick="SearchSubmit_Click" />
        <asp:Label ID="SearchLabel" runat="server" />
        <asp:Table ID="SearchResults" runat="server" />
    </form>
    <p><a href="/dashboard/diary-views.aspx?id=<%= pageDiary.ID %>">Zpět na sdílení deníku</a></p>
</asp:Content>
