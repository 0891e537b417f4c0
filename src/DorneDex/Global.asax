<%@ Application Codebehind="Global.asax.cs" Inherits="DorneDex.WebApiApplication" Language="C#" %>
