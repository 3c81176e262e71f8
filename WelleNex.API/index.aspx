<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="index.aspx.cs" Inherits="WelleNex.API.index" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>index</title>
</head>
<body>
    <form id="form1" runat="server">
        <asp:Button ID="Button1" runat="server" Text="getBillData" OnClick="Button1_Click" />
    </form>
</body>
</html>
