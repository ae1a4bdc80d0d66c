<%@ Application Codebehind="Global.asax.cs" Inherits="Final_Project.MvcApplication" Language="C#" %>
