<%@ Page Title="Ověření emailu" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" CodeBehind="confirm_email.aspx.cs" Inherits="Stavebni_Denik.confirm_email" %>
<asp:Content ContentPlaceHolderID="BodyPlaceHolder" runat="server">
    <h1>Ověření emailu</h1>
    <sd:Message ID="Message" runat="server" />
    <%= ConfirmEmail() %>
</asp:Content>
