<%@ Application Codebehind="Global.asax.cs" Inherits="Privenex.AvisodeCargaApiNet.WebApiApplication" Language="C#" %>
