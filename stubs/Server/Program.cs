// Starts the server stand-in of Backend.cs on 127.0.0.1 at the port given on the command line.
using System;
using System.Threading;

namespace Server
{
	static class Program
	{
		static void Main (string[] args)
		{
			var backend = new Backend (int.Parse (args [0]));
			backend.Start ();
			Console.WriteLine ("server stand-in listening on " + backend.Address);
			Thread.Sleep (Timeout.Infinite);
		}
	}
}
