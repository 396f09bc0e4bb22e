<%@ Application Language="C#" Inherits="ZenriVel.Global" %>
