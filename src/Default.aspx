<%@ Page Title="Úvod" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" CodeBehind="Default.aspx.cs" Inherits="Stavebni_Denik.Default" %>
<asp:Content ContentPlaceHolderID="BodyPlaceHolder" runat="server">
    <h1>Stavební Deník</h1>
    <p>Elektronický stavební deník: zápisy podepsané osobním certifikátem, účastníci stavby, dokumentace a razítka na jednom místě.</p>
    <p><a href="/Registration.aspx">Zaregistrujte se</a> nebo se <a href="/logon.aspx">přihlaste</a>.</p>
</asp:Content>
