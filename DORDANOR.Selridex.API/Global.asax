<%@ Application Inherits="DORDANOR.Selridex.API.WebApiApplication" Language="C#" %>
