<%@ Application Language="C#" Inherits="DalsaNo.Global" %>
