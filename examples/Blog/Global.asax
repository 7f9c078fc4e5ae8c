<%@ Application Inherits="Blog.Host.Global" Language="C#" %>
