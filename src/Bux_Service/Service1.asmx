<%@ WebService Language="C#" CodeBehind="Service1.asmx.cs" Class="Bux_Service.Service1" %>
