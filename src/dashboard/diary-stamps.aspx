<%@ Page Title="Razítka" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" CodeBehind="diary-stamps.aspx.cs" Inherits="Stavebni_Denik.dashboard.diary_stamps" %>
<asp:Content ContentPlaceHolderID="BodyPlaceHolder" runat="server">
    <h1>Razítka</h1>
    <form id="UploadForm" runat="server" enctype="multipart/form-data">
        <sd:Message ID="Message" runat="server" />
        <label>Obrázek JPEG, PNG nebo BMP do 1 MB <sd:FileUpload ID="UploadFile" runat="server" /></label>
        <asp:Button ID="SubmitFile" runat="server" Text="Nahrát" OnClick="SubmitFile_Click" />
    </form>
    <%= StampsHtml() %>
    <p><a href="/dashboard/diary.aspx?id=<%= pageDiary.ID %>">Zpět do deníku</a></p>
</asp:Content>
