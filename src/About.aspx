<%@ Page Title="O aplikaci" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" CodeBehind="About.aspx.cs" Inherits="Stavebni_Denik.About" %>
<asp:Content ContentPlaceHolderID="BodyPlaceHolder" runat="server">
    <h1>O aplikaci</h1>
    <p>Stavební Deník slouží k vedení stavebního deníku v elektronické podobě. Každý zápis je digitálně podepsán a deník lze sdílet s dalšími účastníky stavby.</p>
</asp:Content>
