<%@ Control Language="C#" AutoEventWireup="true" CodeBehind="Message.ascx.cs" Inherits="Stavebni_Denik.Controls.Message" %>
<asp:Label ID="Message_icon" runat="server" /><asp:Label ID="Message_body" runat="server" />
