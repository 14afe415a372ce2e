<%@ Page Language="C#" Inherits="AspConversion.Tools_Lookup" %>
<!DOCTYPE html>
<html>
<head>
	<title>ZIP Code Lookup</title>
	<script src="https://maps.googleapis.com/maps/api/js"></script>
	<asp:Literal ID="litHeaderCode" runat="server" />
</head>
<body onload="initialize()">
	<form id="form1" runat="server">
		<asp:Literal ID="litMessages" runat="server" />
		<asp:Panel ID="result" runat="server">
			<asp:Label ID="lbl_zip" runat="server" /><br />
			City: <asp:Label ID="lbl_city" runat="server" /><br />
			<asp:Label ID="lbl_area" runat="server" /><br />
			Longitude: <asp:Label ID="lbl_longitude" runat="server" /><br />
			Latitude: <asp:Label ID="lbl_latitude" runat="server" />
		</asp:Panel>
		<div id="map" style="height: 400px"></div>
	</form>
</body>
</html>
