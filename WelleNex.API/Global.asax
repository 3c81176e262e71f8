<%@ Application Codebehind="Global.asax.cs" Inherits="WelleNex.API.WebApiApplication" Language="C#" %>
