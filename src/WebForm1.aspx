<%@ Page Language="C#" AutoEventWireup="true" ValidateRequest="false" CodeBehind="WebForm1.aspx.cs" Inherits="WebTicketing.API.WebForm1" %>

<!DOCTYPE html>
<html>
<head>
    <title>WebTicketing API</title>
</head>
<body>
    <form id="form1" runat="server">
        <input type="hidden" id="activeTab" runat="server" />
        <p>
            <asp:Button ID="btTestRunning" runat="server" Text="Test running" OnClick="btTestRunning_Click" />
            <asp:Button ID="btnSaveConfig" runat="server" Text="Save config" OnClick="btnSaveConfig_Click" />
            <asp:Button ID="btnChangeConfig" runat="server" Text="Change config" OnClick="btnChangeConfig_Click" />
            <asp:Button ID="btnProtokoll" runat="server" Text="Protocol" OnClick="btnProtokoll_Click" />
            <asp:Button ID="btnHTMLConvert" runat="server" Text="HTML convert" OnClick="btnHTMLConvert_Click" />
            <asp:Button ID="btnHTMLConvertToText" runat="server" Text="HTML to text" OnClick="btnHTMLConvertToText_Click" />
        </p>
        <asp:TextBox ID="meResult" runat="server" TextMode="MultiLine" Rows="25" Columns="120" />
    </form>
</body>
</html>
