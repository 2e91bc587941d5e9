<%@ Page Title="Změna údaje" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" CodeBehind="edit_diary.aspx.cs" Inherits="Stavebni_Denik.dashboard.edit_diary" %>
<asp:Content ContentPlaceHolderID="BodyPlaceHolder" runat="server">
    <h1>Změna údaje</h1>
    <p><a href="/dashboard/diary.aspx?id=<%= pageDiary.ID %>"><%: pageDiary.Name %></a></p>
    <form id="EditForm" runat="server">
        <sd:Message ID="Message" runat="server" />
        <asp:Table ID="EditTable" runat="server" />
        <asp:Button ID="SubmitEditDiary" runat="server" Text="Uložit změnu" OnClick="SubmitEditDiary_Click" />
    </form>
</asp:Content>
