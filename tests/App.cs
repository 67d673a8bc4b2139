// Starts the app on the Android stand-in as the device does, in an AppDomain of its own (a new process of
// the app), against the server stand-in, which runs once for all tests on a free loopback port.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Android.Host;
using Server;

namespace Tests
{
	public sealed class App : IDisposable
	{
		public static readonly Backend Server = StartServer ();
		public static readonly string Database = Path.Combine (Environment.GetFolderPath (Environment.SpecialFolder.Personal), "telletia.db3");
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
