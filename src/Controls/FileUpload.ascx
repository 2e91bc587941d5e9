<%@ Control Language="C#" AutoEventWireup="true" CodeBehind="FileUpload.ascx.cs" Inherits="Stavebni_Denik.Controls.FileUpload" %>
<asp:FileUpload ID="InputFile" runat="server" />
