// Stand-in for the servers the app calls: accounts and orders, vehicles, promotions, face cards, Google's
// geocoding and place suggestions, and the card-payment gateway. One HTTP listener on 127.0.0.1 that
// answers by path whatever host the app named, in memory. The card gateway is billing and declines unless
// a test's own call approves; the dispatcher commands cabs and is not rebuilt: a test's own call sets an
// order's status, cab and cab location.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using System.Threading;
using System.Web;

namespace Server
{
	public class Backend
	{
		static readonly string[] vehicles = { "SEDAN", "MINIVAN", "WHEELCHAIR VAN" };
		static readonly Dictionary<string, string> promotions = new Dictionary<string, string> (StringComparer.OrdinalIgnoreCase) {
			{ "WELCOME5", "$5.00 off this trip" },
			{ "NIGHTOWL", "10% off rides between 10 PM and 4 AM" }
		};
		static readonly Place[] places = {
			new Place ("100 Main St, Fairview, VA 22001, USA", 38.5342, -77.0211),
			new Place ("250 Oak Ave, Fairview, VA 22001, USA", 38.5301, -77.0199),
			new Place ("18 Market Sq, Fairview, VA 22001, USA", 38.5388, -77.0260),
			new Place ("900 River Rd, Fairview, VA 22002, USA", 38.5450, -77.0105),
			new Place ("42 Station Pl, Fairview, VA 22002, USA", 38.5225, -77.0320),
			new Place ("7 Hospital Dr, Fairview, VA 22003, USA", 38.5510, -77.0402)
		};

		readonly HttpListener listener = new HttpListener ();
		readonly object gate = new object ();
		readonly Dictionary<string, Account> accounts = new Dictionary<string, Account> ();
		readonly List<Order> orders = new List<Order> ();
		readonly Dictionary<string, string> drivers = new Dictionary<string, string> ();
		readonly Random random = new Random ();
		int lastOrder = 1000;

		public readonly string Address;

		// Set only by a test's own call: the billing stand-in answers declined otherwise.
		public bool ApproveCards;

		public Backend (int port)
		{
			Address = "http://127.0.0.1:" + port + "/";
			listener.Prefixes.Add (Address);
		}

		public IList<Order> Orders {
			get {
				lock (gate)
					return orders.ToList ();
			}
		}

		public void Start ()
		{
			listener.Start ();
			new Thread (Serve) { IsBackground = true }.Start ();
		}

		public void Stop ()
		{
			listener.Stop ();
		}

		// What the dispatcher would do to an order: its status, cab number and cab location ("lat, lng").
		public void Dispatch (string rid, string status, string cab, string location)
		{
			lock (gate) {
				var order = orders.Single (o => o.Id == rid);
				order.Status = status;
				order.Cab = cab;
				order.Location = location;
			}
		}

		void Serve ()
		{
			while (listener.IsListening) {
				HttpListenerContext context;
				try {
					context = listener.GetContext ();
				} catch (HttpListenerException) {
					return;
				}
				ThreadPool.QueueUserWorkItem (_ => Answer (context));
			}
		}

		void Answer (HttpListenerContext context)
		{
			var raw = context.Request.RawUrl;
			var path = raw.Split ('?') [0];
			var query = HttpUtility.ParseQueryString (raw.Contains ("?") ? raw.Substring (raw.IndexOf ('?') + 1) : "");
			byte[] body;
			if (path.EndsWith (".png")) {
				bool known;
				lock (gate)
					known = drivers.ContainsValue (Path.GetFileNameWithoutExtension (path));
				body = known ? File.ReadAllBytes (Path.Combine (AppDomain.CurrentDomain.BaseDirectory, "driver.png")) : null;
				context.Response.ContentType = "image/png";
			} else {
				string reply;
				lock (gate)
					reply = Reply (path.ToLowerInvariant (), query);
				body = Encoding.UTF8.GetBytes (reply);
			}
			if (body == null)
				context.Response.StatusCode = 404;
			else
				context.Response.OutputStream.Write (body, 0, body.Length);
			context.Response.Close ();
		}

		string Reply (string path, NameValueCollection q)
		{
			Account account;
			Order order;
			switch (path.Substring (path.LastIndexOf ('/') + 1)) {
			case "register.aspx":
				if (accounts.ContainsKey (q ["U"]))
					return "Account already exists";
				accounts [q ["U"]] = new Account { User = q ["U"], Password = HttpUtility.UrlDecode (q ["P"]), Email = q ["E"], Phone = q ["N"], Language = q ["L"] };
				return "Account created Successfully";
			case "login.aspx":
				if (accounts.TryGetValue (q ["U"], out account) && account.Password == q ["P"])
					return "Authenticated EM:" + account.Email + "PH:" + account.Phone + ":ED";
				return "Login Failed";
			case "password.aspx":
				if (!accounts.TryGetValue (q ["U"], out account))
					return "Update Failed";
				account.Password = HttpUtility.UrlDecode (q ["P"]);
				return "Update Successful";
			case "recoverpassword.aspx":
				account = accounts.Values.FirstOrDefault (a => string.Equals (a.Email, q ["E"], StringComparison.OrdinalIgnoreCase));
				if (account == null)
					return "Email not found";
				Console.WriteLine ("mail to " + account.Email + ": your user name is " + account.User + ", with a temporary password");
				return "Success";
			case "update.aspx":
				if (!accounts.TryGetValue (q ["u"], out account))
					return "Update Failed";
				if (accounts.Values.Any (a => a != account && a.Phone == q ["n"]))
					return "Phone already exists";
				if (accounts.Values.Any (a => a != account && string.Equals (a.Email, q ["E"], StringComparison.OrdinalIgnoreCase)))
					return "Email already exists";
				account.Phone = q ["n"];
				account.Email = q ["E"];
				account.Language = q ["L"];
				return "Update Successful";
			case "vehicles.aspx":
				return string.Join (",", vehicles);
			case "newres.aspx":
				if (orders.Any (o => o.User == q ["u"] && o.Status != "Q" && o.Status != "O"))
					return "Reservation refused: this user has an open order";
				order = new Order { Id = (++lastOrder).ToString (), User = q ["u"], Created = DateTime.Now, Parameters = q };
				orders.Add (order);
				return "RID:" + order.Id + ":RID";
			case "orderdetails.aspx":
				order = orders.FirstOrDefault (o => o.Id == q ["id"]);
				if (order == null)
					return "Order not found";
				return "PA:" + order.Parameters ["a"] + "PT:" + order.Parameters ["t"] + "ST:" + order.Status + "CN:" + order.Cab + "CL:" + order.Location + "ED:";
			case "cancel.aspx":
				order = orders.FirstOrDefault (o => o.Id == q ["r"]);
				if (order == null)
					return "Order not found";
				order.Status = "Q";
				return "Cancelled";
			case "recentorder.aspx":
				order = orders.LastOrDefault (o => o.User == q ["u"] && o.Created.Date == DateTime.Today);
				return order == null ? "No orders today" : "RD:" + order.Id + ":RD";
			case "facecard.aspx":
				if (string.IsNullOrEmpty (q ["C"]) || !orders.Any (o => o.Cab == q ["C"]))
					return "No such cab";
				if (!drivers.ContainsKey (q ["C"]))
					drivers [q ["C"]] = (drivers.Count + 1).ToString ();
				return "ID:" + drivers [q ["C"]] + ":ID";
			case "review.aspx":
				order = orders.FirstOrDefault (o => o.Id == q ["r"]);
				if (order == null)
					return "Review not posted";
				order.Review = q;
				return "Review Posted!";
			case "promotion.aspx":
				string description;
				return promotions.TryGetValue (q ["P"] ?? "", out description) ? description : "Code not Valid";
			case "vip-a.aspx":
				return ApproveCards ? "A:" + random.Next (100000, 999999) + ":A" : "D:Declined:D";
			case "xml":
				// Unlike Google's place autocomplete, this answers with every fixed place whose
				// address contains the input, ignoring case, and gives each prediction only a
				// description.
				if (path.EndsWith ("/autocomplete/xml"))
					return "<AutocompletionResponse><status>OK</status>" + string.Concat (places.Where (p => p.Address.IndexOf (q ["input"] ?? "", StringComparison.OrdinalIgnoreCase) >= 0).Select (p => "<prediction><description>" + SecurityElement.Escape (p.Address) + "</description></prediction>")) + "</AutocompletionResponse>";
				return Geocode (q ["latlng"], q ["address"]);
			}
			return "Unknown request";
		}

		// The nearest place to "lat,lng", or the place whose address holds the given one.
		static string Geocode (string latlng, string address)
		{
			Place place;
			if (latlng != null) {
				// Unlike Google's reverse geocoding, this returns a single result: the fixed place
				// with the smallest squared difference in degrees. For example, "38.5342,-77.0211"
				// gives 100 Main St exactly.
				var at = latlng.Split (',').Select (x => double.Parse (x, CultureInfo.InvariantCulture)).ToArray ();
				place = places.OrderBy (p => Math.Pow (p.Lat - at [0], 2) + Math.Pow (p.Lng - at [1], 2)).First ();
			} else
				place = places.FirstOrDefault (p => address != null && p.Address.IndexOf (address.Trim (), StringComparison.OrdinalIgnoreCase) >= 0);
			if (place == null)
				return "<GeocodeResponse><status>ZERO_RESULTS</status></GeocodeResponse>";
			return "<GeocodeResponse><status>OK</status><result><formatted_address>" + SecurityElement.Escape (place.Address) + "</formatted_address><geometry><location><lat>"
				+ place.Lat.ToString (CultureInfo.InvariantCulture) + "</lat><lng>" + place.Lng.ToString (CultureInfo.InvariantCulture) + "</lng></location></geometry></result></GeocodeResponse>";
		}

		class Account
		{
			public string User, Password, Email, Phone, Language;
		}

		class Place
		{
			public readonly string Address;
			public readonly double Lat, Lng;

			public Place (string address, double lat, double lng)
			{
				Address = address;
				Lat = lat;
				Lng = lng;
			}
		}

		public class Order
		{
			public string Id, User, Status = "I", Cab = "", Location = "";
			public DateTime Created;
			public NameValueCollection Parameters, Review;
		}
	}
}
