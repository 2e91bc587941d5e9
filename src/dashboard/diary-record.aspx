<%@ Page Title="Nový záznam" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" CodeBehind="diary-record.aspx.cs" Inherits="Stavebni_Denik.dashboard.diary_record" %>
<asp:Content ContentPlaceHolderID="BodyPlaceHolder" runat="server">
    <h1>Nový záznam do stavebního deníku</h1>
    <form runat="server" enctype="multipart/form-data">
        <sd:Message ID="Message" runat="server" />
        <label>Záznam o stavbě <asp:TextBox ID="DiaryRecord" runat="server" TextMode="MultiLine" Rows="10" Columns="60" /></label>
        <p>Datum</p>
        <asp:Calendar ID="DiaryDate" runat="server" />
        <label>Certifikát (.pfx) <sd:FileUpload ID="DiaryCertificate" runat="server" /></label>
        <label>Heslo k privátnímu klíči <asp:TextBox ID="DiaryCertificatePass" runat="server" TextMode="Password" /></label>
        <asp:Button ID="SubmitDiaryRecord" runat="server" Text="Podepsat a vložit záznam" OnClick="SubmitDiaryRecord_Click" />
    </form>
    <p><a href="/dashboard/diary.aspx?id=<%= pageDiary.ID %>">Zpět do deníku</a></p>
</asp:Content>
