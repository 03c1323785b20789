<%@ Application Codebehind="Global.asax.cs" Inherits="BrivoRio.WebApiApplication" Language="C#" %>
