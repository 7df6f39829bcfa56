<%@ Control Language="C#" Inherits="Sysazo.Lemoon.Admin.Controls.Langs" %>
