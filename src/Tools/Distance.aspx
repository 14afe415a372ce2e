<%@ Page Language="C#" Inherits="AspConversion.Tools_Distance" %>
<!DOCTYPE html>
<html>
<head>
	<title>Distance</title>
	<script src="https://maps.googleapis.com/maps/api/js"></script>
	<asp:Literal ID="litHeaderCode" runat="server" />
</head>
<body onload="initialize()">
	<form id="form1" runat="server">
		<asp:Literal ID="litMessages" runat="server" />
		<div id="map" style="height: 400px"></div>
		<div id="outputDiv"></div>
	</form>
</body>
</html>
