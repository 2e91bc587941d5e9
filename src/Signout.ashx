<%@ WebHandler Language="C#" CodeBehind="Signout.ashx.cs" Class="Stavebni_Denik.Signout" %>
