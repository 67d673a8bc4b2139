// Starts the app on the Android stand-in as the device does, in an AppDomain of its own (a new process of
// the app), against the server stand-in, which runs once for all tests on a free loopback port.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Android.Host;
using Mono.Data.Sqlite;
using Server;

namespace Tests
{
	public sealed class App : IDisposable
	{
		public static readonly Backend Server = StartServer ();
		public static readonly string Database = Path.Combine (Environment.GetFolderPath (Environment.SpecialFolder.Personal), "telletia.db3");
		static int users;
		readonly AppDomain domain;
		readonly Phone phone;

		public string Screen { get; private set; }

		// A new data folder unless the app should find the data of its last run.
		public App (bool newData = true)
		{
			Directory.CreateDirectory (Path.GetDirectoryName (Database));
			if (newData)
				File.Delete (Database);
			domain = AppDomain.CreateDomain ("app", null, AppDomain.CurrentDomain.SetupInformation);
			phone = (Phone)domain.CreateInstanceAndUnwrap (typeof(Phone).Assembly.FullName, typeof(Phone).FullName);
			Screen = phone.Start ("TelleTia.Android");
		}

		public bool Ended {
			get { return phone.Ended; }
		}

		public string Do (params string[] commands)
		{
			foreach (var command in commands)
				Screen = phone.Run (command);
			return Screen;
		}

		public void Dispose ()
		{
			phone.Stop ();
			AppDomain.Unload (domain);
		}

		// A user name, phone and email that no other test uses.
		public static string NewUser ()
		{
			return "user" + (++users);
		}

		public static string PhoneOf (string user)
		{
			return "555" + (10000000 + int.Parse (user.Substring (4))).ToString ().Substring (1);
		}

		// Registers the user through the register screen and signs in, to the main screen.
		public string SignUp (string user, string language = "eng", bool remember = false)
		{
			Do ("tap btnRegister", "type username " + user, "type phoneNumber " + PhoneOf (user), "type email " + user + "@example.com",
				"type password secret1", "type confirmPassword secret1", "tap " + language, "tap registerButton");
			Do ("type tbUserName " + user, "type tbPassword secret1");
			if (remember)
				Do ("tap rbAutoLogin");
			return Do ("tap btnSignIn");
		}

		// One value from the app's database.
		public static object Query (string sql, object value)
		{
			using (var db = new SqliteConnection ("Data Source=" + Database)) {
				db.Open ();
				var command = db.CreateCommand ();
				command.CommandText = sql;
				command.Parameters.AddWithValue ("@value", value);
				return command.ExecuteScalar ();
			}
		}

		// Puts a valid card on file through the profile's card screen.
		public string AddCard ()
		{
			Do ("tab 3", "tap btnUpdateCard");
			return EnterCard ();
		}

		// Fills in a valid card on the card screen and adds it.
		public string EnterCard ()
		{
			return Do ("type newCardName Card Holder", "type newCardCardNumber 4111111111111111", "type newCardExpDate 1230", "type newCardCvv 123", "tap newCardAddButton");
		}

		// A quick order from the GPS address, with the card gateway approving; returns the order's id.
		public string PlaceQuickOrder (string user)
		{
			Do ("tab 0", "fix 38.5342 -77.0211", "tap btnCreate");
			DoApproved ("tap btnConfirmQuickOrder");
			return Server.Orders.Last (o => o.User == user).Id;
		}

		// A command during which the card gateway approves.
		public string DoApproved (string command)
		{
			Server.ApproveCards = true;
			try {
				return Do (command);
			} finally {
				Server.ApproveCards = false;
			}
		}

		// A command during which the servers can't be reached.
		public string DoOffline (string command)
		{
			Environment.SetEnvironmentVariable (Phone.ServerSetting, "http://127.0.0.1:1/");
			try {
				return Do (command);
			} finally {
				Environment.SetEnvironmentVariable (Phone.ServerSetting, Server.Address);
			}
		}

		static Backend StartServer ()
		{
			var probe = new TcpListener (IPAddress.Loopback, 0);
			probe.Start ();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop ();
			var server = new Backend (port);
			server.Start ();
			Environment.SetEnvironmentVariable (Phone.ServerSetting, server.Address);
			return server;
		}
	}
}
