<%@ Page Title="Registrace" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" CodeBehind="Registration.aspx.cs" Inherits="Stavebni_Denik.Registration" %>
<asp:Content ContentPlaceHolderID="BodyPlaceHolder" runat="server">
    <h1>Registrace</h1>
    <form runat="server">
        <sd:Message ID="Message" runat="server" />
        <label>Tituly před jménem <asp:TextBox ID="DegreePrefix" runat="server" /></label>
        <label>Jméno <asp:TextBox ID="FirstName" runat="server" /></label>
        <label>Příjmení <asp:TextBox ID="LastName" runat="server" /></label>
        <label>Tituly za jménem <asp:TextBox ID="DegreeAppend" runat="server" /></label>
        <label>Email <asp:TextBox ID="Email" runat="server" /></label>
        <label>Heslo <asp:TextBox ID="Password1" runat="server" TextMode="Password" /></label>
        <label>Heslo znovu <asp:TextBox ID="Password2" runat="server" TextMode="Password" /></label>
        <label><asp:CheckBox ID="PrivacyCheckBox" runat="server" /> Souhlasím se zpracováním osobních údajů</label>
        <asp:Button ID="SubmitRegistration" runat="server" Text="Zaregistrovat se" OnClick="SubmitRegistration_Click" />
    </form>
</asp:Content>
