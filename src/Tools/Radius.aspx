<%@ Page Language="C#" Inherits="AspConversion.Tools_Radius" %>
<!DOCTYPE html>
<html>
<head>
	<title>Radius</title>
	<script src="https://maps.googleapis.com/maps/api/js"></script>
	<script src="https://unpkg.com/google-maps-infobox@2.0.0/infobox-lib.js"></script>
	<asp:Literal ID="litHeaderCode" runat="server" />
</head>
<body onload="initialize()">
	<form id="form1" runat="server">
		<asp:Literal ID="litMessages" runat="server" />
		<asp:Literal ID="lit_results" runat="server" />
		<div id="map" style="height: 400px"></div>
	</form>
</body>
</html>
