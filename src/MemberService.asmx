<%@ WebService Language="C#" Class="ZenriVel.MemberService" %>
