/*
 * Looks up a street address from a coordinate pair, or one coordinate from an address, by sending
 * a blocking HTTP GET to the Google geocoding XML endpoint and cutting text out of the reply. It
 * also computes the distance between two points on a sphere. Each lookup builds its own URL, reads
 * the whole body into one string, closes the reader and response, and then takes the text between
 * the first opening tag it looks for and the first matching closing tag. No XML parser is used and
 * the static methods share no state, so getLat and getLong each cost a separate round trip.
 */
using System;
using System.Text;
using System.IO;
using System.Net;
using System.Web;
using System.Xml.XPath;
using System.Xml.Serialization;
using System.Web.Services;
using System.Net.Mail;

namespace TelleTia.Android
{
	public class GeoCoding
	{
		public GeoCoding ()
		{
		}

		/// <summary>
		/// lat and lon go into the query as given, joined by a comma. A reply without
		/// formatted_address yields an empty string, and errors from the request reach the caller.
		/// </summary>
		public static string getAddress(string lat,string lon){
			// use geocoding api to fetch address from latitude and longitude
			string address = string.Empty;

			WebRequest req;
			WebResponse resp;
			StreamReader sr;

			StringBuilder sb = new StringBuilder();
			sb.Append("https://maps.googleapis.com/maps/api/geocode/xml?latlng=");
			sb.Append(lat+","+lon);
			sb.Append("&sensor=true");



			req  = WebRequest.Create(sb.ToString());
			resp = req.GetResponse();
			Stream stream = resp.GetResponseStream();
			sr   = new StreamReader(stream);
			string all = sr.ReadToEnd();
			sr.Close();
			resp.Close();

			string start = string.Empty;
			string end =string.Empty;

			//begin tags
			if (all.IndexOf("<formatted_address>") > -1)
			{
				start = all.Substring(all.IndexOf("<formatted_address>") );
				end = all.Substring(all.IndexOf("</formatted_address>"));
				// Worked example: for x<formatted_address>A B</formatted_address>y, start is 43
				// characters long and end is 21. The length is 43 - 19 - 21 = 3, which is A B,
				// read from just past the 19-character opening tag. Only the first such element in
				// the reply is read.
				address = all.Substring((all.IndexOf("<formatted_address>")+19),start.Length-19-end.Length);
			}

			return address;
		}

		public static string getLong(string address){
			string value = string.Empty;

			WebRequest req;
			WebResponse resp;
			StreamReader sr;

			StringBuilder sb = new StringBuilder();
			sb.Append("https://maps.googleapis.com/maps/api/geocode/xml?address=");
			sb.Append(address);
			sb.Append("&sensor=true");

			req  = WebRequest.Create(sb.ToString());
			resp = req.GetResponse();
			Stream stream = resp.GetResponseStream();
			sr   = new StreamReader(stream);
			string all = sr.ReadToEnd();
			sr.Close();
			resp.Close();

			string start = string.Empty;
			string end =string.Empty;

			//begin tags
			if (all.Contains("<lng>"))
			{
				start = all.Substring(all.IndexOf("<lng>") );
				end = all.Substring(all.IndexOf("</lng>"));
				// This uses the same cut as getAddress, with the 5-character <lng> tag; the first
				// <lng> in the reply wins.
				value = all.Substring((all.IndexOf("<lng>")+5),start.Length-5-end.Length);
			}

			return value;
		}

		public static string getLat(string address){
			string value = string.Empty;

			WebRequest req;
			WebResponse resp;
			StreamReader sr;

			StringBuilder sb = new StringBuilder();
			sb.Append("https://maps.googleapis.com/maps/api/geocode/xml?address=");
			sb.Append(address);
			sb.Append("&sensor=true");

			req  = WebRequest.Create(sb.ToString());
			resp = req.GetResponse();
			Stream stream = resp.GetResponseStream();
			sr   = new StreamReader(stream);
			string all = sr.ReadToEnd();
			sr.Close();
			resp.Close();

			string start = string.Empty;
			string end =string.Empty;

			//begin tags
			if (all.Contains("<lat>"))
			{
				start = all.Substring(all.IndexOf("<lat>") );
				end = all.Substring(all.IndexOf("</lat>"));
				// This mirrors getLong, with the 5-character <lat> tag.
				value = all.Substring((all.IndexOf("<lat>")+5),start.Length-5-end.Length);
			}

			return value;
		}

		/// <summary>
		/// Digits after the point are read as minutes, weighted 10, 1, 0.1 and so on, then added to
		/// degrees times 60 and divided by 60. For 38.30 that gives 30 minutes, 38*60 + 30 = 2310,
		/// and a result of 38.5. Without a point, minutes are 0.
		/// </summary>
		private static decimal DMtoDD(decimal dm){
			string sDegree;
			string sMin;

			decimal degree;
			decimal min;

			string temp = dm.ToString();
			int location = temp.IndexOf(".");
			decimal last = temp.Length;
			if (location < 0) {
				sDegree = temp;
				sMin = "00";
			} else {
				sDegree = temp.Substring(0, location);
				sMin = temp.Substring(location+1, Convert.ToInt32(last)-(location+1));
			}

			min = 0;
			last = 10;
			for (int i = 0; i < sMin.Length; i++) {
				int x = (Convert.ToInt32(sMin.Substring(i, 1)));
				min = min +(x * last);
				last = last / 10;
			}

			min = (Convert.ToInt32 (sDegree) * 60) + min;
			min = Convert.ToDecimal (min) / 60;
			return min;
		}

		public static decimal GetDistance(decimal start_lat, decimal start_lng, decimal end_lat, decimal end_lng)
		{
			// Identical points return exactly 0 without any trigonometry.
			if ((start_lat == end_lat) && (start_lng == end_lng))
			{
				return 0.0M;
			}
			double degreesToRadians = Math.PI / 180.0;

			var phi1 = Convert.ToDouble(start_lat) * degreesToRadians;
			var lambda1 = Convert.ToDouble(start_lng) * degreesToRadians;

			var phi2 = Convert.ToDouble(end_lat) * degreesToRadians;
			var lambda2 = Convert.ToDouble(end_lng) * degreesToRadians;

			var cosTheta = Math.Sin(phi1) * Math.Sin(phi2) + Math.Cos(phi1) * Math.Cos(phi2) * Math.Cos(lambda1 - lambda2);
			// Rounding can take two very close points just past 1, where the square root below
			// would be of a negative number.
			cosTheta = Math.Max(-1, Math.Min(1, cosTheta));
			// This equals acos(cosTheta), since 2*atan(1) is pi/2 and atan(-x/sqrt(1-x*x)) is
			// -asin(x). At cosTheta = 1 the double division gives negative infinity and theta
			// comes out 0; at -1 it comes out pi.
			var theta = Math.Atan(-1 * cosTheta / Math.Sqrt(-1 * cosTheta * cosTheta + 1)) + 2 * Math.Atan(1);

			// The distance scales linearly with theta: 0.01 radian gives about 39.56.
			var distance = theta * 3437.7387 * 1.1508;

			return Convert.ToDecimal(distance);
		}

	}
}
