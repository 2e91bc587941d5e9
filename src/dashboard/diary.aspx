<%@ Page Title="Stavební deník" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" CodeBehind="diary.aspx.cs" Inherits="Stavebni_Denik.dashboard.diary" %>
<asp:Content ContentPlaceHolderID="HeadPlaceHolder" runat="server">
    <style>.public-key { display: none; }</style>
    <script>
        function ShowKey(id, element) {
            var key = document.getElementById('key-' + id);
            key.style.display = key.style.display == 'block' ? 'none' : 'block';
        }
    </script>
</asp:Content>
<asp:Content ContentPlaceHolderID="BodyPlaceHolder" runat="server">
    <h1><%: pageDiary.Name %></h1>
    <p><%: pageDiary.Village %>, k. ú. <%: pageDiary.Cadastral %>, <%: pageDiary.Region %></p>
    <% if (!isViewOnly) { %>
    <p>
        <a class="button" href="/dashboard/diary-record.aspx?id=<%= pageDiary.ID %>">Nový záznam</a>
        <a class="button" href="/dashboard/diary-stamps.aspx?id=<%= pageDiary.ID %>">Razítka</a>
        <a class="button" href="/dashboard/diary-views.aspx?id=<%= pageDiary.ID %>">Sdílení deníku</a>
        <a class="button" href="/dashboard/close-diary.aspx?id=<%= pageDiary.ID %>">Uzavřít deník</a>
    </p>
    <% } %>
    <% if (pageDiary.Closed) { %>
    <p><a class="button" href="/dashboard/export-diary.aspx?id=<%= pageDiary.ID %>">Export deníku</a></p>
    <% } %>
    <h1>Záznamy</h1>
    <form runat="server">
        <asp:Calendar ID="DiaryCalendar" runat="server" OnDayRender="DiaryCalendar_DayRender" />
        <asp:Button ID="ResetCalendar" runat="server" Text="Zobrazit posledních deset záznamů" OnClick="ResetCalendar_Click" />
    </form>
    <%= DiaryRecords() %>
    <%= DiaryDetails() %>
</asp:Content>
