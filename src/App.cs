/*
 * Three ASP.NET code-behind pages look up US ZIP Codes or Canadian postal codes in a database and
 * draw the result on a Google Map. Each Page_Load first checks that the required request
 * parameters are present. If any is missing it lists them in litMessages; otherwise it calls
 * Calculate. Calculate runs parameterized queries through a DataTools instance and writes
 * HTML-encoded results into controls. It then registers a startup script that defines a JavaScript
 * initialize function to build the map. Tools_Lookup shows one code, Tools_Distance compares two
 * codes by straight-line and road distance, and Tools_Radius lists the codes that lie within a
 * radius of one code.
 */
using System;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web;

namespace AspConversion {
	/// <summary>
	/// Page that shows the city, state or province, and coordinates for one ZIP Code or postal
	/// code, with a map centred on it.
	/// </summary>
	public class Tools_Lookup : System.Web.UI.Page {
	
	
		/// <summary>
		/// ASP.NET assigns these protected fields from the controls in the page markup that have
		/// matching IDs, so renaming a field or an ID breaks that link.
		/// </summary>
		protected System.Web.UI.WebControls.Literal litHeaderCode;
	
		protected System.Web.UI.HtmlControls.HtmlForm form1;
	
		protected System.Web.UI.WebControls.Panel result;
	
		protected System.Web.UI.WebControls.Label lbl_zip;
	
		protected System.Web.UI.WebControls.Label lbl_city;
	
		protected System.Web.UI.WebControls.Label lbl_area;
	
		protected System.Web.UI.WebControls.Label lbl_longitude;
	
		protected System.Web.UI.WebControls.Label lbl_latitude;
	
		/// <summary>
		/// Receives raw HTML: either the list of missing parameters or the failure message, so only
		/// fixed text is ever written into it.
		/// </summary>
		protected System.Web.UI.WebControls.Literal litMessages;
	
		/// <summary>
		/// Each page instance has its own DataTools, which Calculate uses for its query against
		/// DataTools.DataSources.SydaNor.
		/// </summary>
		private DataTools dt = new DataTools();

		/// <summary>
		/// Request.Params searches the query string, form, cookies and server variables, so the
		/// parameters can arrive by GET or POST. Both checks always run, so a request missing both
		/// values gets two list items in one &lt;ul&gt;. Calculate runs only when nothing is
		/// missing.
		/// </summary>
		protected void Page_Load(object sender, System.EventArgs e) {
			// Validate required parameters
			string requiredParameters = "";
			
			if(Request.Params["zipcode"]== null || Request.Params["zipcode"].Length == 0)
				requiredParameters += "<li>Parameter zipcode cannot be missing or blank</li>";			

			if(Request.Params["country"]== null || Request.Params["country"].Length == 0)
				requiredParameters += "<li>Parameter country cannot be missing or blank</li>";
			
			if(requiredParameters.Length>0)
				litMessages.Text = string.Format("<ul>{0}</ul>",requiredParameters);
			else
				Calculate();
		}
	
		/// <summary>
		/// Picks the table from the country, reads the first matching row, fills the labels and
		/// registers the map script. Because the label and map steps come after the query, a query
		/// exception skips them entirely.
		/// </summary>
		public void Calculate()  {
			// Any exception ends Calculate with a message, leaving whatever labels were already
			// set.
			try {
				// The country is lowercased, so "US" and "us" both match. Any other country leaves
				// CommandText empty, the query fails, and the catch shows that the lookup failed.
				string countryCode = Request["country"].ToString().ToLower();
				
				//Build Query
				// Select country based two letter country code (ie. US or CA).
    			SqlCommand command = new SqlCommand();
				
				// Get city, area code, and country code.
				if (countryCode.Equals("us")){
					command.CommandText = "SELECT * FROM us WHERE zipcode = @Zipcode;";
				}else if(countryCode.Equals("ca")){
					command.CommandText = "SELECT * FROM ca WHERE postalcode = @Zipcode;";
				}
								// SqlClient sends at most Size characters: 5 for a ZIP Code (a ZIP+4 is
								// cut to its ZIP Code) and 7 for a postal code such as "M5V 2T6".
								command.Parameters.Add("@ZipCode",SqlDbType.VarChar,countryCode.Equals("ca") ? 7 : 5).Value = Request["zipcode"].ToString();
				
				// The command is built without a connection; GetDataSet receives the command
				// together with the data source to use.
				DataSet dataSet = dt.GetDataSet(command, DataTools.DataSources.SydaNor);
			
				// Format the output
				string city = string.Empty;
				string longitude = string.Empty;
				string latitude = string.Empty;
				string state = string.Empty;
				string areacode = string.Empty;
				string zipLabel = string.Empty;
				// The code shown is taken from the request rather than from the row, so the label
				// repeats what was typed even when no row matched.
				string zipcode = Request["zipcode"].ToString();
				
				// Create Zip code or Postal code label.	
				if (countryCode.Equals("us")){
					zipLabel = "ZIP Code";
				}else if(countryCode.Equals("ca")){
					zipLabel = "Postal Code";
				}
				// Only the first row is used. If nothing matched, city, longitude and latitude
				// stay empty, but the labels are still written.
				if(dataSet!=null && dataSet.Tables.Count>0 && dataSet.Tables[0].Rows.Count>0){
					DataRow dataRow = dataSet.Tables[0].Rows[0];
					city = dataRow["city"].ToString();
					longitude = dataRow["longitude"].ToString();
					latitude = dataRow["latitude"].ToString();
					
					// US rows supply state and statecode, and Canadian rows supply province and
					// provincecode. Both are stored in the same two variables so one label format
					// serves both countries.
					if (countryCode.Equals("us")){
						state = dataRow["state"].ToString();
						areacode = dataRow["statecode"].ToString();
					}else if(countryCode.Equals("ca")){
						state = dataRow["province"].ToString();
						areacode = dataRow["provincecode"].ToString();
					}
				}			
				// Label.Text is rendered without encoding, so the request and database values are
				// HTML-encoded before they are assigned.
				lbl_zip.Text = HttpUtility.HtmlEncode(zipLabel + ": " + zipcode);
				lbl_city.Text = HttpUtility.HtmlEncode(city);
				lbl_longitude.Text = HttpUtility.HtmlEncode(longitude);
				lbl_latitude.Text = HttpUtility.HtmlEncode(latitude);
				// Show state if US, and the province is CA
				
				if (countryCode.Equals("ca")){
					// For "ca" this gives text such as "Province: Ontario (ON)". lbl_area is
					// written only for the two known countries.
					lbl_area.Text = HttpUtility.HtmlEncode("Province: " + state +" (" + areacode + ")");
				}else if (countryCode.Equals("us")){
					lbl_area.Text = HttpUtility.HtmlEncode("State: " + state +" (" + areacode + ")");
				}
				
				// Draw map
				StringBuilder sbscript = new StringBuilder();
				sbscript.Append(System.Environment.NewLine);
				sbscript.Append("// Creates a Google Map with the ZIP Code location as centerpoint.");
				sbscript.Append(System.Environment.NewLine);
				sbscript.Append("function initialize() {");
				sbscript.Append(System.Environment.NewLine);
				// The coordinates are inserted as the row's text without quotes, so the script
				// reads them as numeric literals.
				sbscript.Append("var mapCenter = new google.maps.LatLng(" + latitude + "," + longitude + ");");
				sbscript.Append(System.Environment.NewLine);
				sbscript.Append("var mapOptions = {"); 
				sbscript.Append(System.Environment.NewLine);
				sbscript.Append("zoom: 12,");
				sbscript.Append(System.Environment.NewLine);
				sbscript.Append("center: mapCenter,");
				sbscript.Append(System.Environment.NewLine);
				sbscript.Append("mapTypeId: google.maps.MapTypeId.ROADMAP, disableDefaultUI: false");
				sbscript.Append(System.Environment.NewLine);
				sbscript.Append("};");
				sbscript.Append(System.Environment.NewLine);
				
				sbscript.Append("var map = new google.maps.Map(document.getElementById(\"map\"), mapOptions);");
				sbscript.Append(System.Environment.NewLine);
				sbscript.Append("var marker1 = new google.maps.Marker({ position: mapCenter, map: map, });");
				sbscript.Append(System.Environment.NewLine);
				// Closing the function
				sbscript.Append("}");
				// With addScriptTags true, the script is wrapped in a script element and emitted
				// near the end of the form. The type and key "scriptAPI" identify it, so a second
				// registration with the same pair in one request is ignored.
				this.Page.ClientScript.RegisterStartupScript(GetType(), "scriptAPI", sbscript.ToString(), true);
				
			}catch (Exception){litMessages.Text = "<ul><li>The lookup failed</li></ul>";}
		}
	}

	/// <summary>
	/// Page that looks up two codes, computes the straight-line (beeline) distance between them,
	/// and draws both points, the line, a driving route and a road distance on a map.
	/// </summary>
	public class Tools_Distance : System.Web.UI.Page {
	
	
		protected System.Web.UI.WebControls.Literal litHeaderCode;
	
		protected System.Web.UI.HtmlControls.HtmlForm form1;
	
		protected System.Web.UI.WebControls.Literal litMessages;
	
		/// <summary>
		/// Used twice per request, once for each code's query.
		/// </summary>
		private DataTools dt = new DataTools();

		/// <summary>
		/// Collects every missing or blank parameter among the five, then calculates only if the
		/// list stays empty.
		/// </summary>
		protected  void Page_Load(object sender, System.EventArgs e) {
			// Validate required parameters
			string requiredParameters = "";
			
			if(Request.Params["zipcode1"]== null || Request.Params["zipcode1"].Length == 0)
				requiredParameters += "<li>Parameter zipcode1 cannot be missing or blank</li>";			

			if(Request.Params["country1"]== null || Request.Params["country1"].Length == 0)
				requiredParameters += "<li>Parameter country1 cannot be missing or blank</li>";
			
			if(Request.Params["zipcode2"]== null || Request.Params["zipcode2"].Length == 0)
				requiredParameters += "<li>Parameter zipcode2 cannot be missing or blank</li>";
			
			if(Request.Params["country2"]== null || Request.Params["country2"].Length == 0)
				requiredParameters += "<li>Parameter country2 cannot be missing or blank</li>";			
			
			if(Request.Params["unit"]== null || Request.Params["unit"].Length == 0)
				requiredParameters += "<li>Parameter unit cannot be missing or blank</li>";			

			if(requiredParameters.Length>0)
				litMessages.Text = string.Format("<ul>{0}</ul>",requiredParameters);
			else
				Calculate();
		}
	
		/// <summary>
		/// Looks up both points, computes the haversine distance in miles or kilometres, and
		/// registers a script that draws markers, the beeline and a driving route. The script also
		/// asks the Distance Matrix service for the road distance. Any failure, including a code
		/// with no matching row, ends in the catch message.
		/// </summary>
		public void Calculate()  {
			try {
				string unit = Request["unit"].ToString(); 
				// Get longitude and latitude for the two zips or postal codes entered.
				SqlCommand command = new SqlCommand();
				// A US point is read from the us table, filtered by country code as well as by
				// code; a Canadian point from the ca table, with room for a 7-character postal code.
				command.CommandText = "SELECT * FROM us WHERE countrycode = @CountryCode AND zipcode = @Zipcode;";
				// The "ca" test ignores case. Every other country value, such as "US", "Us" or an
				// unknown code, uses the us query, and its filter then compares countrycode with
				// the value as typed.
				if (Request["country1"].ToString().ToLower().Equals("ca"))
					command.CommandText = "SELECT * FROM ca WHERE postalcode = @Zipcode;";
				// @CountryCode is added even when the ca query text does not refer to it.
				command.Parameters.Add("@CountryCode",SqlDbType.VarChar,2).Value = Request["country1"].ToString();
				command.Parameters.Add("@ZipCode",SqlDbType.VarChar,Request["country1"].ToString().ToLower().Equals("ca") ? 7 : 5).Value = Request["zipcode1"].ToString();
				
				// Rows[0] is read without a check. An empty result or a missing table throws, and
				// the catch turns that into the distance message.
				DataSet dataSet = dt.GetDataSet(command, DataTools.DataSources.SydaNor);
				// Format the output		
				DataRow dataRow1 = dataSet.Tables[0].Rows[0];

				// Lookup second zip code
				command = new SqlCommand();
				// A fresh command is created so the second lookup gets its own parameter
				// collection instead of adding duplicate names to the first.
				command.CommandText = "SELECT * FROM us WHERE countrycode = @CountryCode AND zipcode = @Zipcode;";
				if (Request["country2"].ToString().ToLower().Equals("ca"))
					command.CommandText = "SELECT * FROM ca WHERE postalcode = @Zipcode;";
				command.Parameters.Add("@CountryCode",SqlDbType.VarChar,2).Value = Request["country2"].ToString();
				command.Parameters.Add("@ZipCode",SqlDbType.VarChar,Request["country2"].ToString().ToLower().Equals("ca") ? 7 : 5).Value = Request["zipcode2"].ToString();
				
				DataSet dataSet2 = dt.GetDataSet(command, DataTools.DataSources.SydaNor);
				// Format the output	
				DataRow dataRow2 = dataSet2.Tables[0].Rows[0];

				// Degrees are converted to radians for the trigonometry below. For example, 45
				// degrees × π/180 = 0.7854.
				double point1latitude = double.Parse(dataRow1["latitude"].ToString()) * System.Math.PI/180;
				double point1longitude = double.Parse(dataRow1["longitude"].ToString()) * System.Math.PI/180;		
				double point2latitude = double.Parse(dataRow2["latitude"].ToString()) * System.Math.PI/180;
				double point2longitude = double.Parse(dataRow2["longitude"].ToString()) * System.Math.PI/180;

				string slat1;
				string slon1;
				string slat2;
				string slon2;

				double dlon;
				double dlat;
				
				// The unconverted degree strings are kept for the map script, so the coordinates
				// appear there exactly as stored.
				slat1  = dataRow1["latitude"].ToString();  
				slon1  = dataRow1["longitude"].ToString();  
				slat2  = dataRow2["latitude"].ToString();  
				slon2  = dataRow2["longitude"].ToString();  


				dlon = point2longitude - point1longitude; 
				dlat = point2latitude - point1latitude; 
				
				// This is the haversine term. For two points one degree of latitude apart on the
				// same longitude, dlat = 0.017453 and dlon = 0, which gives a = sin²(0.0087266) ≈
				// 0.0000762.
				double a = System.Math.Pow(System.Math.Sin(dlat/2),2) + System.Math.Cos(point1latitude) * System.Math.Cos(point2latitude) * System.Math.Pow(System.Math.Sin(dlon/2),2);
				double c = 2 * System.Math.Atan2(System.Math.Sqrt(a), System.Math.Sqrt(1-a));
				// 3958.754 is the Earth's radius in miles. Continuing the example, c ≈ 0.017453,
				// so the distance is ≈ 69.09 miles.
				double beelineDistance = 3958.754 * c;
				
				// Convert miles to KM
				if (unit.ToUpper() == "KM"){
					// Any casing of "km" converts the distance, so 69.09 miles becomes ≈ 111.19
					// km. Every other unit leaves the distance in miles.
					beelineDistance = beelineDistance * 1.609344;
				}
				// Draw map
				StringBuilder sbscript = new StringBuilder();
				// The script declares globals, then defines initialize (map, markers, beeline,
				// route), calculateDistances (road distance) and callback (output). Only
				// initialize calls the other functions.
				sbscript.Append(System.Environment.NewLine);
				sbscript.Append("var directionDisplay;");
				sbscript.Append(System.Environment.NewLine);
				sbscript.Append("var directionsService = new google.maps.DirectionsService();");
				sbscript.Append(System.Environment.NewLine);
				sbscript.Append("function initialize() {");
				sbscript.Append(System.Environment.NewLine);
				sbscript.Append("    ///////////////////////////////////");
				sbscript.Append(System.Environment.NewLine);
				sbscript.Append("    /// Draw map");
				sbscript.Append(System.Environment.NewLine);
				sbscript.Append("    ///////////////////////////////////");
				sbscript.Append(System.Environment.NewLine);
				// No center is given here; the view comes from fitBounds on both markers at the
				// end of initialize.
				sbscript.Append("    var mapOptions = {");
				sbscript.Append("        zoom: 9,");
				sbscript.Append("        mapTypeId: google.maps.MapTypeId.ROADMAP,");
				sbscript.Append("\t    disableDefaultUI: true");
				sbscript.Append("    };");
				
				sbscript.Append("    var map = new google.maps.Map(document.getElementById('map'), mapOptions);");
				sbscript.Append("\tvar latlngbounds = new google.maps.LatLngBounds();");
				sbscript.Append("    ///////////////////////////////////");
				sbscript.Append(System.Environment.NewLine);
				sbscript.Append("    /// Draw first marker");
				sbscript.Append(System.Environment.NewLine);
				sbscript.Append("    ///////////////////////////////////");
				sbscript.Append(System.Environment.NewLine);
				// Each position is added to latlngbounds so the final fitBounds shows both
				// markers.
				sbscript.Append("\tvar pos1 = new google.maps.LatLng(" + slat1 + "," + slon1 + ");");
				sbscript.Append("\tlatlngbounds.extend(pos1);");
				
				sbscript.Append("    var marker1 = new google.maps.Marker({");      
				sbscript.Append("        position: pos1,");    
				sbscript.Append("        map: map");   
				sbscript.Append("    });");
				sbscript.Append("    ///////////////////////////////////");
				sbscript.Append(System.Environment.NewLine);
				sbscript.Append("    /// Draw second marker");
				sbscript.Append(System.Environment.NewLine);
				sbscript.Append("    ///////////////////////////////////");
				sbscript.Append(System.Environment.NewLine);
				sbscript.Append("    var pos2 = new google.maps.LatLng(" + slat2 + "," + slon2 + ");");
				sbscript.Append("    latlngbounds.extend(pos2);");
				
				sbscript.Append("    var marker2 = new google.maps.Marker({");      
				sbscript.Append("        position: pos2,");    
				sbscript.Append("        map: map");   
				sbscript.Append("    });");
				
				sbscript.Append("    ///////////////////////////////////");
				sbscript.Append(System.Environment.NewLine);
				sbscript.Append("    /// Draw Beeline");
				sbscript.Append(System.Environment.NewLine);
				sbscript.Append("    ///////////////////////////////////");
				sbscript.Append(System.Environment.NewLine);
				sbscript.Append("  \tvar linecoords = [pos1,pos2];");          	
				// The orange polyline joins the two markers directly and is the line whose length
				// is the beeline distance.
				sbscript.Append("\tvar linepath = new google.maps.Polyline({path: linecoords,strokeColor: \"#F81\",strokeOpacity: 1.0,strokeWeight: 3});");                 
				sbscript.Append("\tlinepath.setMap(map);");
				sbscript.Append("    ///////////////////////////////////");
				sbscript.Append(System.Environment.NewLine);
				sbscript.Append("    /// Draw Road connection");
				sbscript.Append(System.Environment.NewLine);
				sbscript.Append("    ///////////////////////////////////");
				sbscript.Append(System.Environment.NewLine);
				sbscript.Append("    directionsDisplay = new google.maps.DirectionsRenderer();");          	
				// suppressMarkers avoids drawing route markers on top of the two already drawn,
				// and preserveViewport keeps the route from overriding the fitBounds view.
				sbscript.Append("\tvar directionRendererOptions ={suppressMarkers: true,preserveViewport: true,polylineOptions:{strokeColor: \"#00F\",strokeOpacity: 0.5,strokeWeight: 3}}; ");  	
				sbscript.Append("\tdirectionsDisplay.setOptions(directionRendererOptions); ");      
				sbscript.Append("\tdirectionsDisplay.setMap(map);");
				// Origin and destination are passed as "lat,lon" strings with DRIVING mode. The
				// route is drawn only when the status is OK; any other status leaves the map
				// without a route.
				sbscript.Append("\tvar request = {origin:\"" + slat1 + "," + slon1 + "\",destination:\"" + slat2 + "," + slon2 + "\",travelMode: google.maps.DirectionsTravelMode.DRIVING};"); 
				sbscript.Append("\tdirectionsService.route(request, function(response, status) {if (status == google.maps.DirectionsStatus.OK) {directionsDisplay.setDirections(response);}});");  
				// The unit comes from the request and sits inside a double-quoted JavaScript
				// string, so it is JavaScript-string-encoded.
				sbscript.Append("\tcalculateDistances(\"" + HttpUtility.JavaScriptStringEncode(Request.Params["unit"].ToString()) +"\");");
				sbscript.Append("\tmap.fitBounds(latlngbounds);");
				sbscript.Append("\tmap.panToBounds(latlngbounds);");
				// Closing the function
				sbscript.Append("}");
				
				// Calculating distance			
				sbscript.Append("///////////////////////////////////");
				sbscript.Append(System.Environment.NewLine);
				sbscript.Append("/// Calculate Road Distance");
				sbscript.Append(System.Environment.NewLine);
				sbscript.Append("///////////////////////////////////");
				sbscript.Append(System.Environment.NewLine);
				// The unit comparisons are exact and case-sensitive. "KM" or "Miles" matches
				// neither branch, so no matrix request is sent and outputDiv is not filled, even
				// though the C# side already converted "KM" to kilometres.
				sbscript.Append("function calculateDistances(unit) {");
				sbscript.Append("var service = new google.maps.DistanceMatrixService();");			
				sbscript.Append("if(unit==\"km\"){");
				sbscript.Append("service.getDistanceMatrix(");
				sbscript.Append("    {");
				sbscript.Append("        origins: [new google.maps.LatLng(" + slat1 + "," + slon1 + ")],");
				sbscript.Append("        destinations: [new google.maps.LatLng(" + slat2 + "," + slon2 + ")],");
				sbscript.Append("    travelMode: google.maps.TravelMode.DRIVING,");
				sbscript.Append("    unitSystem: google.maps.UnitSystem.METRIC,");
				sbscript.Append("    avoidHighways: false,");
				sbscript.Append("    avoidTolls: false");
				sbscript.Append("    }, callback);");			
				sbscript.Append("    }");
				
				sbscript.Append("if(unit==\"miles\"){");
				sbscript.Append("service.getDistanceMatrix(");
				sbscript.Append("    {");
				sbscript.Append("        origins: [new google.maps.LatLng(" + slat1 + "," + slon1 + ")],");
				sbscript.Append("        destinations: [new google.maps.LatLng(" + slat2 + "," + slon2 + ")],");
				sbscript.Append("    travelMode: google.maps.TravelMode.DRIVING,");
				sbscript.Append("    unitSystem: google.maps.UnitSystem.IMPERIAL,");
				sbscript.Append("    avoidHighways: false,");
				sbscript.Append("    avoidTolls: false");
				sbscript.Append("    }, callback);");			
				sbscript.Append("    }");
				sbscript.Append("}");	
				
				sbscript.Append("function callback(response, status) {");
				// On any status other than OK, the script shows an alert and writes nothing to
				// outputDiv.
				sbscript.Append("if (status != google.maps.DistanceMatrixStatus.OK) {");
				sbscript.Append("    alert('Error was: ' + status);");
				sbscript.Append("} else {");
				sbscript.Append("    var origins = response.originAddresses;");
				sbscript.Append("    var destinations = response.destinationAddresses;");
				sbscript.Append("    var outputDiv = document.getElementById('outputDiv');");
				sbscript.Append("    outputDiv.innerHTML = '';");
				sbscript.Append("    var distance;");
				// With one origin and one destination, the loops produce one element. Each element
				// replaces its text in outputDiv after the first clear.
				sbscript.Append("    for (var i = 0; i < origins.length; i++) {");
				sbscript.Append("    var results = response.rows[i].elements;");
				sbscript.Append("    for (var j = 0; j < results.length; j++) {");
				sbscript.Append("    distance = results[j].distance.text;");
				// Each JavaScript replace with a string removes only the first occurrence. A text
				// such as "1,234 km" becomes "1234 " after the unit and the comma are removed.
				sbscript.Append("    distance = distance.replace(\"mi\", \"\");");
				sbscript.Append("    distance = distance.replace(\"km\", \"\");");
				sbscript.Append("    distance = distance.replace(\",\", \"\");");
				// The unit lands inside a JavaScript string that is assigned to innerHTML. It is
				// therefore HTML-encoded for the markup and then JavaScript-string-encoded for the
				// literal.
				string unitHtml = HttpUtility.JavaScriptStringEncode(HttpUtility.HtmlEncode(Request.Params["unit"].ToString()));
				// Math.Round with no mode rounds to even at a midpoint; for example, 69.093
				// becomes 69.1. The road figure comes from the service, while the beeline figure
				// is fixed into the script as text.
				sbscript.Append("        outputDiv.innerHTML += \"Result:<br/>Distance: \" + distance + ' " + unitHtml + " (Road)<br>' + \"Distance: " + System.Math.Round(beelineDistance,1) + " " + unitHtml +" (Beeline)\";");
				sbscript.Append("    }");
				sbscript.Append("    }");
				sbscript.Append("}");
				sbscript.Append("}");

				// Uses the same key and type pattern as the lookup page, so one script block is
				// emitted per request.
				this.Page.ClientScript.RegisterStartupScript(GetType(), "scriptAPI", sbscript.ToString(), true);
				
			}catch (Exception){litMessages.Text = "<ul><li>The distance could not be calculated</li></ul>";}
		}
	}
	
	/// <summary>
	/// Page that lists the codes within a radius of one code, each with its distance, and draws the
	/// radius as a circle on a map.
	/// </summary>
	public class Tools_Radius : System.Web.UI.Page {
	
	
		protected System.Web.UI.WebControls.Literal litHeaderCode;
	
		protected System.Web.UI.HtmlControls.HtmlForm form1;
	
		protected System.Web.UI.WebControls.Literal litMessages;
	
		/// <summary>
		/// Receives HTML built from encoded pieces joined by raw line breaks.
		/// </summary>
		protected System.Web.UI.WebControls.Literal lit_results;
	
		private DataTools dt = new DataTools();

		/// <summary>
		/// Requires zipcode, country, radius and unit, and lists every missing one before doing any
		/// lookup.
		/// </summary>
		protected void Page_Load(object sender, System.EventArgs e) {
			// Validate required parameters
			string requiredParameters = "";
			
			if(Request.Params["zipcode"]== null || Request.Params["zipcode"].Length == 0)
				requiredParameters += "<li>Parameter zipcode cannot be missing or blank</li>";			

			if(Request.Params["country"]== null || Request.Params["country"].Length == 0)
				requiredParameters += "<li>Parameter country cannot be missing or blank</li>";
			
			if(Request.Params["radius"]== null || Request.Params["radius"].Length == 0)
				requiredParameters += "<li>Parameter radius cannot be missing or blank</li>";
			
			if(Request.Params["unit"]== null || Request.Params["unit"].Length == 0)
				requiredParameters += "<li>Parameter unit cannot be missing or blank</li>";			

			if(requiredParameters.Length>0)
				litMessages.Text = string.Format("<ul>{0}</ul>",requiredParameters);
			else
				Calculate();
		}
	
		/// <summary>
		/// First finds the centre coordinates. It then queries every row whose approximate distance
		/// is within the radius, builds the result list and registers the circle map.
		/// </summary>
		public void Calculate() {
			// The empty catch swallows any exception without a message, so lit_results keeps only
			// what was assigned before the failure.
			try {
				double ilon = 0;
				double ilat = 0;
				string city = string.Empty;
				string citystateDisplay = string.Empty;
				string resultsDisplay = string.Empty;
				string citystate = string.Empty;
				string zipcode_results = string.Empty;
				string searchControl = string.Empty;

				string unit = Request["unit"].ToString();
				double radius = 0;
				// A radius that does not parse becomes 0. After the next step the radius is in
				// kilometres: 10 miles becomes 16.09344. "km" and any other unit are used as
				// given.
				double.TryParse(Request["radius"].ToString(),out radius);
				// Convert Miles to KM 
				if (unit.ToLower().Equals("miles"))
				   radius = radius * 1.609344;
				// Lookup country and zip code supplied.
				string countryCode = Request["country"].ToString().ToLower();
				string zipLabel = string.Empty;
				string zipcode = Request["zipcode"].ToString();
				// Create Zip code or Postal code label
				if (countryCode.Equals("us")){
					zipLabel = " ZIP Code";
				}else if(countryCode.Equals("ca")){
					zipLabel = " Postal Code";
				}
				SqlCommand command = new SqlCommand();
				// Get longitude and latitude
				if (countryCode.Equals("us")){
					command.CommandText = "SELECT * FROM us WHERE zipcode = @Zipcode";
				}else if(countryCode.Equals("ca")){
					command.CommandText = "SELECT * FROM ca WHERE postalcode = @Zipcode";
				}				
				// SqlClient sends at most Size characters: 5 for a ZIP Code, 7 for a postal code.
				command.Parameters.Add("@ZipCode",SqlDbType.VarChar,countryCode.Equals("ca") ? 7 : 5).Value = Request["zipcode"].ToString();

				// If the centre code has no row, ilat and ilon stay 0 and citystateDisplay stays
				// empty. The search then runs around latitude 0, longitude 0.
				DataSet dataSet = dt.GetDataSet(command, DataTools.DataSources.SydaNor);
				// Format the output
				
				if( dataSet!=null && dataSet.Tables.Count>0 && dataSet.Tables[0].Rows.Count>0) {
					DataRow dataRow = dataSet.Tables[0].Rows[0];
					double.TryParse(dataRow["longitude"].ToString(),out ilon); 
					double.TryParse(dataRow["latitude"].ToString(),out ilat);
					city = dataRow["city"].ToString();
					// The two text parts are encoded separately and joined by a raw <br/>. The
					// line break survives while the request and database text stay encoded. The
					// result is later JavaScript-encoded into the map label.
					citystateDisplay = HttpUtility.HtmlEncode(Request["radius"].ToString() +" " + unit + " around " + zipLabel) + "<br/>" + HttpUtility.HtmlEncode(zipcode + " " + city);
					if (countryCode.Equals("us")){
						citystate = dataRow["statecode"].ToString();
					}else if(countryCode.Equals("ca")){
						citystate = dataRow["provincecode"].ToString();
					}
				}
				
				SqlCommand command2 = new SqlCommand();

				// Flat approximation in kilometres: each degree of latitude counts as 110.7 and
				// each degree of longitude as 75.6, whatever the latitude. A point 0.1° north and
				// 0.1° east gives sqrt(11.07² + 7.56²) ≈ 13.41.
				string distanceSql = "SQRT(POWER((@Latitude-latitude)*110.7,2)+POWER((@Longitude-longitude)*75.6,2))";
				
				string sql = string.Empty; 
				
				// Search the US or the Canadian table depending on the country.
				if (countryCode.Equals("us")){
					// The same expression appears in the select list, the filter and the ordering,
					// so rows within the radius come back nearest first. Aliasing statecode or
					// provincecode and postalcode gives both tables the same column names for the
					// loop.
					sql = "SELECT city, statecode AS areacode, longitude, latitude, zipcode, " + distanceSql + " AS distance FROM us WHERE " + distanceSql + " <= @Radius ORDER BY " + distanceSql + " ASC";
				}else if (countryCode.Equals("ca")){
					// Get results from Canadian database instead.
					sql = "SELECT city, provincecode AS areacode, longitude, latitude, postalcode AS zipcode, " + distanceSql + " AS distance FROM ca WHERE " + distanceSql + " <= @Radius ORDER BY " + distanceSql + " ASC";
				}
				
				command2.CommandText = sql;
				// The centre and radius are sent as Float parameters; the distance expression uses
				// them in every row's calculation.
				command2.Parameters.Add("@Latitude",SqlDbType.Float).Value = ilat;
				command2.Parameters.Add("@Longitude",SqlDbType.Float).Value = ilon;
				command2.Parameters.Add("@Radius",SqlDbType.Float).Value = radius;
				
				DataSet dataSet2 = dt.GetDataSet(command2, DataTools.DataSources.SydaNor);

				
				// loop1 marks the first row. It is set to 2 after each row, so only the first
				// iteration takes the first branch.
				int loop1 = 1;
				double londiff = 0;
				double latdiff = 0;
				if( dataSet2!=null && dataSet2.Tables.Count>0 && dataSet2.Tables[0].Rows.Count>0) {
						
					foreach (System.Data.DataRow dr in dataSet2.Tables[0].Rows){
						// The first row is the searched location itself
						if (loop1 == 1) {
						 // The first row is always labelled with distance 0, relying on the
						 // ordering to put the searched location first.
						 zipcode_results = " (0  " + unit + ")";
						 resultsDisplay = HttpUtility.HtmlEncode(dr["zipcode"].ToString() + " " + dr["city"].ToString() + ", " + dr["areacode"].ToString() + zipcode_results) + "<br>"; 
						 // searchControl is only read by the Contains test below. It accumulates
						 // the quoted codes already listed.
						 searchControl = " zipcode IN ('" + dr["zipcode"] + "'";
						}else{
							// This is a substring test on the accumulated text, so a code that
							// already appears is skipped. For example, a ZIP Code shared by
							// several city rows is listed only once.
							if(!searchControl.Contains(dr["zipcode"].ToString()))
							{
								double point2latitude = 0;
								double point2longitude = 0;
								
								double.TryParse(dr["latitude"].ToString(),out point2latitude);
								double.TryParse(dr["longitude"].ToString(),out point2longitude);

								searchControl = searchControl + ", '" + dr["zipcode"] + "'";
	
								// These are differences in degrees; the same scale factors as
								// distanceSql convert them to kilometres.
								latdiff = ilat - point2latitude;
								londiff = ilon - point2longitude;
								
								// Calculate miles
								if(unit.ToLower().Equals("miles")){
									// For miles, the kilometre figure is divided by 1.609344, so
									// 13.41 km becomes 8.33 and shows as 8.3. AwayFromZero rounds
									// a midpoint such as 8.25 up to 8.3.
									zipcode_results = " (" + System.Math.Round(System.Math.Sqrt(System.Math.Pow(latdiff*110.7,2)+System.Math.Pow(londiff*75.6,2))/1.609344,1, MidpointRounding.AwayFromZero) + "  " + unit + ")";
								}
								// Calculate kilometres
								else if(unit.ToLower().Equals("km")){
									// In kilometres no division is applied. Any unit other than
									// "miles" or "km", in any case, leaves the previous row's
									// distance text in zipcode_results.
									zipcode_results = " (" + System.Math.Round(System.Math.Sqrt(System.Math.Pow(latdiff*110.7,2)+System.Math.Pow(londiff*75.6,2)),1, MidpointRounding.AwayFromZero) + "  " + unit + ")";
									
								}
				
								// The row text is encoded before the raw line break is appended,
								// matching the first row's format.
								resultsDisplay = resultsDisplay + HttpUtility.HtmlEncode(dr["zipcode"].ToString() + " " + dr["city"].ToString() + ", " + dr["areacode"] + zipcode_results) + "<br />";
							}
						}
					loop1 = 2;
					}
				}
				// Assigned even when no rows matched, in which case the literal is set to an empty
				// string.
				lit_results.Text = resultsDisplay;
				

				// Draw map
				StringBuilder sbscript = new StringBuilder();

				sbscript.Append("function initialize() {");
				sbscript.Append(System.Environment.NewLine);
				sbscript.Append("    ///////////////////////////////////");
				sbscript.Append(System.Environment.NewLine);
				sbscript.Append("    /// Draw map");
				sbscript.Append(System.Environment.NewLine);
				sbscript.Append("    ///////////////////////////////////");
				sbscript.Append(System.Environment.NewLine);
				// ilat and ilon are doubles formatted into the script. They are 0 when the centre
				// code was not found.
				sbscript.Append("var mapCenter = new google.maps.LatLng(" + ilat + "," + ilon + ");");
				sbscript.Append(System.Environment.NewLine);
				sbscript.Append("    var mapOptions = {");
				sbscript.Append("        zoom: 9,");
				sbscript.Append("        center: mapCenter,");
				sbscript.Append("        mapTypeId: google.maps.MapTypeId.ROADMAP,");
				sbscript.Append("\t    disableDefaultUI: true");
				sbscript.Append("    };");
				sbscript.Append("    var map = new google.maps.Map(document.getElementById('map'), mapOptions);");
				sbscript.Append(System.Environment.NewLine);
				sbscript.Append("    ///////////////////////////////////");
				sbscript.Append(System.Environment.NewLine);
				sbscript.Append("    /// Draw marker");
				sbscript.Append(System.Environment.NewLine);
				sbscript.Append("    ///////////////////////////////////");
				sbscript.Append(System.Environment.NewLine);
				sbscript.Append("    var marker1 = new google.maps.Marker({");
				sbscript.Append("        position: mapCenter,");    
				sbscript.Append("        map: map,");  
				sbscript.Append("        zIndex: 2");    
				sbscript.Append("    });");
				sbscript.Append("    ///////////////////////////////////");
				sbscript.Append(System.Environment.NewLine);
				sbscript.Append("    /// Draw Circle");
				sbscript.Append(System.Environment.NewLine);
				sbscript.Append("    ///////////////////////////////////");
				sbscript.Append(System.Environment.NewLine);
				// A google.maps.Circle radius is in metres, so a kilometre radius of 16.09344
				// becomes 16093.44.
				sbscript.Append("var circle = new google.maps.Circle({"  + 
								System.Environment.NewLine + 
								"map: map,"  + 
								System.Environment.NewLine + 
								"radius: " + radius * 1000 + "," + 
								System.Environment.NewLine + 
								"center: mapCenter," + 
								System.Environment.NewLine + 
								"strokeColor: \"#0000FF\"," + 
								System.Environment.NewLine + 
								"strokeOpacity: 0.4," + 
								System.Environment.NewLine + 
								"strokeWeight: 2," + 
								System.Environment.NewLine + 
								"zIndex: 1," + 
								System.Environment.NewLine + 
								"fillColor: \"#FFCC00\"," + 
								System.Environment.NewLine + 
								"fillOpacity: 0.25, " + 
								System.Environment.NewLine + 
								"});");
				sbscript.Append(System.Environment.NewLine);
				sbscript.Append("/////////////////////////////////////////"); 
				sbscript.Append(System.Environment.NewLine);
				sbscript.Append("/// Draw Label");
				sbscript.Append(System.Environment.NewLine);
				sbscript.Append("/////////////////////////////////////////"); 
				sbscript.Append(System.Environment.NewLine);
				sbscript.Append("var labelText = document.createElement(\"div\");");
				sbscript.Append(System.Environment.NewLine);	
				sbscript.Append("labelText.style.cssText = \"text-align: center; width: 180px; border: 1px solid #333; background: white; font-family:Arial, Helvetica, sans-serif; font-size: 12pt; font-weight: bold;\";");
				sbscript.Append(System.Environment.NewLine);	
				// citystateDisplay already holds encoded HTML. It is JavaScript-string-encoded
				// here because it sits inside a double-quoted literal.
				sbscript.Append("labelText.innerHTML = \"" + HttpUtility.JavaScriptStringEncode(citystateDisplay) + "\";");	
				sbscript.Append(System.Environment.NewLine);
				sbscript.Append("var myOptions = {"); 
				sbscript.Append(System.Environment.NewLine); 
				sbscript.Append("content: labelText,");		
				sbscript.Append(System.Environment.NewLine);	
				sbscript.Append("disableAutoPan: true,");
				sbscript.Append(System.Environment.NewLine);	
				sbscript.Append("pixelOffset: new google.maps.Size(90, -170),");
				sbscript.Append(System.Environment.NewLine);	
				sbscript.Append("position: mapCenter,");
				sbscript.Append(System.Environment.NewLine);	
				sbscript.Append("closeBoxURL: \"\",");
				sbscript.Append(System.Environment.NewLine);	
				sbscript.Append("isHidden: false,");
				sbscript.Append(System.Environment.NewLine);	
				sbscript.Append("pane: \"mapPane\",");		
				sbscript.Append(System.Environment.NewLine);	
				sbscript.Append("zIndex: 3,");	
				sbscript.Append(System.Environment.NewLine);		
				sbscript.Append("enableEventPropagation: true");
				sbscript.Append(System.Environment.NewLine);
				sbscript.Append("};");	
				sbscript.Append(System.Environment.NewLine);	
				// The InfoBox constructor is called as a global, so it must be loaded on the page
				// along with the Maps API.
				sbscript.Append("var ibLabel = new InfoBox(myOptions);");
				sbscript.Append(System.Environment.NewLine);
				sbscript.Append("ibLabel.open(map);");
				sbscript.Append(System.Environment.NewLine);
					
				sbscript.Append("/////////////////////////////////////////"); 
				sbscript.Append(System.Environment.NewLine);
				sbscript.Append("/// Zoom to fit"); 
				sbscript.Append(System.Environment.NewLine);
				sbscript.Append("/////////////////////////////////////////"); 
				sbscript.Append(System.Environment.NewLine);

				// Fitting to the circle's bounds replaces the initial zoom of 9, so the whole
				// radius stays visible for any radius.
				sbscript.Append("map.fitBounds(circle.getBounds());");
				sbscript.Append(System.Environment.NewLine);

				// Closing the function
				sbscript.Append("}");

				// The page is registered with the same "scriptAPI" key as the other pages; only
				// one script block is emitted per request.
				this.Page.ClientScript.RegisterStartupScript(GetType(), "scriptAPI", sbscript.ToString(), true);
				
			}catch (Exception){}
		}
	}
}
