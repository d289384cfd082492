<%@ Application Inherits="VelmeVia.MvcApplication" Language="C#" %>
