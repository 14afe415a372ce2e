// Stands in for the Google Maps JavaScript API and the InfoBox library, which can't be reached
// here, with only the members that the Tools pages' scripts call. Whatever would be drawn on a
// map is written as a line of text into the map's div. The distance service answers with the
// great-circle distance between the points that it is given; route finds no road network here.
(function () {
	var earthRadius = 6371000;
	function where(p) { return p.lat() + ", " + p.lng(); }
	function draw(map, text) {
		if (!map) return null;
		var line = document.createElement("div");
		line.textContent = text;
		map.div.appendChild(line);
		return line;
	}
	function greatCircle(p, q) {
		var r = Math.PI / 180, dlat = (q.lat() - p.lat()) * r, dlng = (q.lng() - p.lng()) * r;
		var a = Math.pow(Math.sin(dlat / 2), 2) + Math.cos(p.lat() * r) * Math.cos(q.lat() * r) * Math.pow(Math.sin(dlng / 2), 2);
		return 2 * earthRadius * Math.atan2(Math.sqrt(a), Math.sqrt(1 - a));
	}
	// Google writes "7.4 mi" and "1,234 km": one decimal below 100, whole numbers with separators above.
	function distanceText(metres, unitSystem) {
		var imperial = unitSystem == maps.UnitSystem.IMPERIAL, n = imperial ? metres / 1609.344 : metres / 1000;
		return (n < 100 ? n.toFixed(1) : Math.round(n).toLocaleString("en-US")) + (imperial ? " mi" : " km");
	}
	function overlay(describe) {
		function Overlay(options) { this.options = options; this.setMap(options.map); }
		Overlay.prototype.setMap = function (map) { draw(map, describe(this.options)); };
		return Overlay;
	}
	function LatLng(lat, lng) {
		this.lat = function () { return lat; };
		this.lng = function () { return lng; };
	}
	function LatLngBounds(sw, ne) { this.sw = sw; this.ne = ne; }
	LatLngBounds.prototype.extend = function (p) {
		var sw = this.sw || p, ne = this.ne || p;
		this.sw = new LatLng(Math.min(sw.lat(), p.lat()), Math.min(sw.lng(), p.lng()));
		this.ne = new LatLng(Math.max(ne.lat(), p.lat()), Math.max(ne.lng(), p.lng()));
	};
	function Map(div, options) {
		this.div = div;
		div.textContent = "";
		draw(this, "Map" + (options.center ? " centred on " + where(options.center) : "") + ", zoom " + options.zoom);
	}
	// The text map has no view to move.
	Map.prototype.fitBounds = Map.prototype.panToBounds = function () {};
	var Circle = overlay(function (o) { return "Circle of " + o.radius + " m around " + where(o.center); });
	Circle.prototype.getBounds = function () {
		var c = this.options.center, dlat = this.options.radius / earthRadius * 180 / Math.PI;
		var dlng = dlat / Math.cos(c.lat() * Math.PI / 180);
		return new LatLngBounds(new LatLng(c.lat() - dlat, c.lng() - dlng), new LatLng(c.lat() + dlat, c.lng() + dlng));
	};
	function DirectionsService() {}
	DirectionsService.prototype.route = function (request, callback) {
		setTimeout(function () { callback(null, maps.DirectionsStatus.ZERO_RESULTS); });
	};
	function DirectionsRenderer() {}
	DirectionsRenderer.prototype.setOptions = function () {};
	DirectionsRenderer.prototype.setMap = function (map) { this.map = map; };
	DirectionsRenderer.prototype.setDirections = function () { draw(this.map, "Route"); };
	function DistanceMatrixService() {}
	DistanceMatrixService.prototype.getDistanceMatrix = function (request, callback) {
		var rows = request.origins.map(function (o) {
			return { elements: request.destinations.map(function (d) {
				var metres = greatCircle(o, d);
				return { status: "OK", distance: { value: Math.round(metres), text: distanceText(metres, request.unitSystem) } };
			}) };
		});
		setTimeout(function () {
			callback({ originAddresses: request.origins.map(where), destinationAddresses: request.destinations.map(where), rows: rows }, maps.DistanceMatrixStatus.OK);
		});
	};
	var maps = {
		LatLng: LatLng, LatLngBounds: LatLngBounds, Map: Map, Circle: Circle,
		Marker: overlay(function (o) { return "Marker at " + where(o.position); }),
		Polyline: overlay(function (o) { return "Line from " + o.path.map(where).join(" to "); }),
		Size: function (width, height) { this.width = width; this.height = height; },
		MapTypeId: { ROADMAP: "roadmap" },
		DirectionsService: DirectionsService, DirectionsRenderer: DirectionsRenderer,
		DirectionsTravelMode: { DRIVING: "DRIVING" }, TravelMode: { DRIVING: "DRIVING" },
		DirectionsStatus: { OK: "OK", ZERO_RESULTS: "ZERO_RESULTS" },
		UnitSystem: { METRIC: 0, IMPERIAL: 1 },
		DistanceMatrixService: DistanceMatrixService, DistanceMatrixStatus: { OK: "OK" }
	};
	window.google = { maps: maps };
	window.InfoBox = function (options) { this.options = options; };
	window.InfoBox.prototype.open = function (map) {
		draw(map, "Label at " + where(this.options.position) + ": ").appendChild(this.options.content);
	};
})();
