<%@ Page Title="Můj účet" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" CodeBehind="user.aspx.cs" Inherits="Stavebni_Denik.dashboard.user" %>
<asp:Content ContentPlaceHolderID="BodyPlaceHolder" runat="server">
    <h1>Můj účet</h1>
    <form runat="server">
        <sd:Message ID="Message" runat="server" />
        <fieldset>
            <legend>Osobní údaje</legend>
            <label>Tituly před jménem <asp:TextBox ID="DegreePrefix" runat="server" /></label>
            <label>Jméno <asp:TextBox ID="FirstName" runat="server" /></label>
            <label>Příjmení <asp:TextBox ID="LastName" runat="server" /></label>
            <label>Tituly za jménem <asp:TextBox ID="DegreeAppend" runat="server" /></label>
            <label>Současné heslo <asp:TextBox ID="Password_user" runat="server" TextMode="Password" /></label>
            <asp:Button ID="SubmitUser" runat="server" Text="Uložit údaje" OnClick="SubmitUser_Click" />
        </fieldset>
        <fieldset>
            <legend>Změna hesla</legend>
            <label>Současné heslo <asp:TextBox ID="Password_password" runat="server" TextMode="Password" /></label>
            <label>Nové heslo <asp:TextBox ID="Password_new1" runat="server" TextMode="Password" /></label>
            <label>Nové heslo znovu <asp:TextBox ID="Password_new2" runat="server" TextMode="Password" /></label>
            <asp:Button ID="SubmitPassword" runat="server" Text="Změnit heslo" OnClick="SubmitPassword_Click" />
        </fieldset>
    </form>
</asp:Content>
