<%@ Page Title="Přidat osobu" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" CodeBehind="add-participant.aspx.cs" Inherits="Stavebni_Denik.dashboard.add_participant" %>
<asp:Content ContentPlaceHolderID="BodyPlaceHolder" runat="server">
    <h1>Přidat osobu</h1>
    <p><a href="/dashboard/diary.aspx?id=<%= pageDiary.ID %>"><%: pageDiary.Name %></a></p>
    <form id="AddForm" runat="server">
        <sd:Message ID="Message" runat="server" />
        <label>Účastník výstavby <asp:DropDownList ID="List" runat="server" AutoPostBack="true" OnSelectedIndexChanged="List_SelectedIndexChanged" /></label>
        <asp:Table ID="AddTable" runat="server" />
        <asp:Button ID="AddParticipant" runat="server" Text="Přidat" OnClick="AddParticipant_Click" />
    </form>
</asp:Content>
