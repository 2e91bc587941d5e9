<%@ Page Title="Uzavřít deník" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" CodeBehind="close-diary.aspx.cs" Inherits="Stavebni_Denik.dashboard.close_diary" %>
<asp:Content ContentPlaceHolderID="BodyPlaceHolder" runat="server">
    <h1>Uzavřít stavební deník</h1>
    <p><a href="/dashboard/diary.aspx?id=<%= pageDiary.ID %>"><%: pageDiary.Name %></a></p>
    <p>Uzavřený deník už nelze měnit a nikdo další jej nebude moci zobrazit. Uzavření potvrďte heslem ke svému účtu.</p>
    <form runat="server">
        <sd:Message ID="Message" runat="server" />
        <label>Heslo <asp:TextBox ID="CloseDiaryPassword" runat="server" TextMode="Password" /></label>
        <asp:Button ID="CloseDiarySubmit" runat="server" Text="Uzavřít deník" OnClick="CloseDiarySubmit_Click" />
    </form>
</asp:Content>
