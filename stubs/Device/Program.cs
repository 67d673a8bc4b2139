// Stand-in for the Android host's launcher: starts the app's MainLauncher activity on the phone of
// stubs/Android, then reads the device's commands from standard input and prints the screen after each.
using System;
using Android.Host;

namespace Device
{
	static class Program
	{
		static void Main ()
		{
			var phone = new Phone ();
			Console.WriteLine (phone.Start ("TelleTia.Android"));
			string line;
			while (!phone.Ended && (line = Console.ReadLine ()) != null) {
				if (line.Trim () == "quit")
					break;
				if (line.Trim () == "")
					continue;
				Console.WriteLine ("> " + line);
				Console.WriteLine (phone.Run (line));
			}
			Environment.Exit (0);
		}
	}
}
