<%@ Page Title="Přihlášení" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" CodeBehind="Logon.aspx.cs" Inherits="Stavebni_Denik.Logon" %>
<asp:Content ContentPlaceHolderID="BodyPlaceHolder" runat="server">
    <h1>Přihlášení</h1>
    <form runat="server">
        <%-- Mono's FormsAuthentication.GetRedirectUrl skips defaultUrl of Web.config; a ReturnUrl in the query string still wins. --%>
        <input type="hidden" name="ReturnUrl" value="<%= System.Web.Security.FormsAuthentication.DefaultUrl %>" />
        <sd:Message ID="Message" runat="server" />
        <label>Email <asp:TextBox ID="Email" runat="server" /></label>
        <label>Heslo <asp:TextBox ID="Password" runat="server" TextMode="Password" /></label>
        <label><asp:CheckBox ID="Persist" runat="server" /> Zapamatovat přihlášení</label>
        <asp:Button ID="SubmitLogin" runat="server" Text="Přihlásit se" OnClick="SubmitLogin_Click" />
    </form>
    <p>Nemáte účet? <a href="/Registration.aspx">Zaregistrujte se.</a></p>
</asp:Content>
