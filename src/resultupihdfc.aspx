<%@ Page Language="C#" AutoEventWireup="true" Inherits="ResultUPIHDFC" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>UPI transaction</title></head>
<body>
  <form id="form1" runat="server">
    <asp:ScriptManager ID="ScriptManager1" runat="server" />
    <asp:Timer ID="UPITimer" runat="server" OnTick="GetUPITick" />
    <div id="divUPIHDFCTransLoader" runat="server">
      <asp:Label ID="lblUPIHDFCTransLoader" runat="server" />
    </div>
    <div id="divUPIHDFCTransComplete" runat="server" visible="false">UPI collect request complete.</div>
    <div id="divTransactionStatus" runat="server"></div>
  </form>
</body>
</html>
