using Xunit;

namespace AspConversion.Tests;

// Expected values are worked out by hand from the rows of src/App_Data/SydaNor.sql.
[Collection("site")]
public class PageTests(Site site) {

	[Fact]
	public void LookupShowsUsZipCode() {
		// us row: 10001, New York, New York, NY, 40.7506, -73.9972
		string page = site.Get("Lookup.aspx?zipcode=10001&country=US");
		Assert.Contains("<span id=\"lbl_zip\">ZIP Code: 10001</span>", page);
		Assert.Contains("<span id=\"lbl_city\">New York</span>", page);
		Assert.Contains("<span id=\"lbl_area\">State: New York (NY)</span>", page);
		Assert.Contains("<span id=\"lbl_longitude\">-73.9972</span>", page);
		Assert.Contains("<span id=\"lbl_latitude\">40.7506</span>", page);
		Assert.Contains("var mapCenter = new google.maps.LatLng(40.7506,-73.9972);", page);
	}

	[Fact]
	public void LookupShowsCanadianPostalCode() {
		// ca row: M5V 2T6, Toronto, Ontario, ON; the country is matched in any case.
		string page = site.Get("Lookup.aspx?zipcode=M5V+2T6&country=ca");
		Assert.Contains("<span id=\"lbl_zip\">Postal Code: M5V 2T6</span>", page);
		Assert.Contains("<span id=\"lbl_city\">Toronto</span>", page);
		Assert.Contains("<span id=\"lbl_area\">Province: Ontario (ON)</span>", page);
	}

	[Fact]
	public void LookupListsMissingAndBlankParameters() {
		string page = site.Get("Lookup.aspx?zipcode=");
		Assert.Contains("<li>Parameter zipcode cannot be missing or blank</li><li>Parameter country cannot be missing or blank</li>", page);
		Assert.DoesNotContain("function initialize()", page);
		Assert.Contains("<span id=\"lbl_zip\"></span>", page);
	}

	// 10001 (40.7506, -73.9972) to 10025 (40.7985, -73.9684):
	// Δlat = 0.0479° = 0.00083601 rad, Δlon = 0.0288° = 0.00050265 rad;
	// a = sin²(0.00041801) + cos(40.7506°)·cos(40.7985°)·sin²(0.00025133)
	//   = 1.7473e-7 + 0.57348 · 6.3165e-8 = 2.1095e-7;
	// c = 2·atan2(√a, √(1−a)) = 9.1859e-4; 3958.754 · c = 3.636 miles → 3.6.
	// To M5V 2T6 (43.6429, -79.3957), read from the ca table: a = 1.85274e-3, c = 0.0861136,
	// 340.902 miles · 1.609344 = 548.63 km → 548.6.
	[Theory]
	[InlineData("10025&country2=US&unit=miles", "Distance: 3.6 miles (Beeline)", "LatLng(40.7985,-73.9684)")]
	[InlineData("M5V+2T6&country2=CA&unit=KM", "Distance: 548.6 KM (Beeline)", "LatLng(43.6429,-79.3957)")]
	public void DistanceGivesBeeline(string point2, string beeline, string latLng2) {
		string page = site.Get($"Distance.aspx?zipcode1=10001&country1=US&zipcode2={point2}");
		Assert.Contains(beeline, page);
		Assert.Contains("new google.maps.LatLng(40.7506,-73.9972)", page);
		Assert.Contains("new google.maps." + latLng2, page);
	}

	[Fact]
	public void DistanceListsMissingParameters() {
		string page = site.Get("Distance.aspx?zipcode1=10001&country1=US&zipcode2=10025&unit=miles");
		Assert.Contains("<ul><li>Parameter country2 cannot be missing or blank</li></ul>", page);
		Assert.DoesNotContain("function initialize()", page);
	}

	// Around 10001 (40.7506, -73.9972), 5 miles = 8.047 km, km = √((Δlat·110.7)² + (Δlon·75.6)²):
	// 10019: Δlat -0.0145 → -1.605, Δlon -0.0114 → -0.862: 1.822 km = 1.13 mi → 1.1
	// 10003: Δlat 0.0187 → 2.070, Δlon -0.0081 → -0.612: 2.159 km = 1.34 mi → 1.3
	// 07030: Δlat 0.0056 → 0.620, Δlon 0.0350 → 2.646: 2.718 km = 1.69 mi → 1.7
	// 10002: Δlat 0.0349 → 3.863, Δlon -0.0109 → -0.824: 3.950 km = 2.45 mi → 2.5
	// 10025: Δlat -0.0479 → -5.303, Δlon -0.0288 → -2.177: 5.732 km = 3.56 mi → 3.6
	// 11201: Δlat 0.0566 → 6.266, Δlon -0.0069 → -0.522: 6.287 km = 3.91 mi → 3.9
	// 10451: Δlat -0.0698 → -7.727, Δlon -0.0723 → -5.466: 9.465 km, outside.
	[Fact]
	public void RadiusListsUsCodesNearestFirst() {
		string page = site.Get("Radius.aspx?zipcode=10001&country=US&radius=5&unit=miles");
		Assert.Contains("10001 New York, NY (0  miles)<br>"
			+ "10019 New York, NY (1.1  miles)<br />10003 New York, NY (1.3  miles)<br />"
			+ "07030 Hoboken, NJ (1.7  miles)<br />10002 New York, NY (2.5  miles)<br />"
			+ "10025 New York, NY (3.6  miles)<br />11201 Brooklyn, NY (3.9  miles)<br />\n", page.Replace("\r", ""));
		Assert.Contains("radius: 8046.72,", page);
	}

	// Around M5V 2T6 (43.6429, -79.3957), 5 km:
	// M5H: Δlat -0.0068 → -0.753, Δlon -0.0131 → -0.990: 1.244 km → 1.2
	// M6G: Δlat -0.0261 → -2.889, Δlon 0.0268 → 2.026: 3.529 km → 3.5
	// M4W: Δlat -0.0367 → -4.063, Δlon -0.0182 → -1.376: 4.289 km → 4.3
	// M4C: Δlat -0.0526 → -5.823, Δlon -0.0774 → -5.851: 8.255 km, outside.
	[Fact]
	public void RadiusListsCanadianCodesInKilometres() {
		string page = site.Get("Radius.aspx?zipcode=M5V+2T6&country=CA&radius=5&unit=km");
		Assert.Contains("M5V 2T6 Toronto, ON (0  km)<br>M5H 2N2 Toronto, ON (1.2  km)<br />"
			+ "M6G 3B7 Toronto, ON (3.5  km)<br />M4W 1A8 Toronto, ON (4.3  km)<br />\n", page.Replace("\r", ""));
		Assert.Contains("radius: 5000,", page);
	}

	[Fact]
	public void RadiusListsMissingParameters() {
		string page = site.Get("Radius.aspx?zipcode=10001&country=US&unit=miles");
		Assert.Contains("<ul><li>Parameter radius cannot be missing or blank</li></ul>", page);
		Assert.DoesNotContain("function initialize()", page);
	}
}
