<%@ Page Title="Nový stavební deník" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" CodeBehind="new_diary.aspx.cs" Inherits="Stavebni_Denik.dashboard.new_diary" %>
<asp:Content ContentPlaceHolderID="BodyPlaceHolder" runat="server">
    <h1>Nový stavební deník</h1>
    <form id="DiaryForm" runat="server">
        <sd:Message ID="Message" runat="server" />
        <asp:HiddenField ID="scroll" runat="server" />
        <label>Název stavby <asp:TextBox ID="DiaryName" runat="server" /></label>
        <label>Kraj <asp:TextBox ID="DiaryRegion" runat="server" /></label>
        <label>Obec <asp:TextBox ID="DiaryVillage" runat="server" /></label>
        <label>Katastrální území <asp:TextBox ID="DiaryCadastral" runat="server" /></label>
        <%-- The extra-row buttons post to a page whose table has more rows; with view state on, Mono fails to load the old state into it (InvalidCastException). Typed values come back from the form, not from view state. --%>
        <asp:Table ID="DiaryTable" runat="server" EnableViewState="false" />
        <asp:Button ID="SubmitNewDiary" runat="server" Text="Založit stavební deník" OnClick="SubmitNewDiary_Click" />
    </form>
</asp:Content>
