<%@ Application Language="C#" Inherits="Sysazo.Lemoon.Global" %>
