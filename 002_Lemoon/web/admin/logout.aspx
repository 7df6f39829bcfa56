<%@ Page Language="C#" Inherits="Sysazo.Lemoon.Admin.Logout" %>
