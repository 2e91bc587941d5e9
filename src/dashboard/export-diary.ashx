<%@ WebHandler Language="C#" CodeBehind="export-diary.ashx.cs" Class="Stavebni_Denik.dashboard.export_diary_pdf" %>
