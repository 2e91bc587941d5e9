<%@ WebHandler Language="C#" CodeBehind="Pdf_test.ashx.cs" Class="Stavebni_Denik.Pdf_test" %>
