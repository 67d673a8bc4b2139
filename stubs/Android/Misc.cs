// Stand-in for the smaller namespaces of Mono.Android that the app calls (Android.OS, Android.Content,
// Android.Runtime, Android.Graphics, Android.Locations, the framework's Android.Resource), and for the
// SQLite.Resource class of a referenced Android library. Only the members the app calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Host;

namespace Android
{
	public class Resource
	{
		public class Layout
		{
			public const int SimpleDropDownItem1Line = 17367050;
			public const int SimpleListItemSingleChoice = 17367056;
		}
	}
}

namespace SQLite
{
	public class Resource
	{
		public class String
		{
			public static int ApplicationName;
			public static int Hello;
		}
	}
}

namespace Android.OS
{
	public class Bundle
	{
	}
}

namespace Android.Content
{
	public class Context
	{
		public const string LocationService = "location";
		public const string InputMethodService = "input_method";

		public object GetSystemService (string name)
		{
			return Phone.Current.GetSystemService (name);
		}
	}

	public class Intent
	{
		internal readonly Type Type;

		public Intent (Context packageContext, Type type)
		{
			Type = type;
		}
	}

	public class DialogClickEventArgs : EventArgs
	{
	}
}

namespace Android.Content.PM
{
	public enum ScreenOrientation
	{
		Portrait = 1,
		NoSensor = 5
	}
}

namespace Android.Runtime
{
	public static class ResourceIdManager
	{
		static bool updated;

		// The app's Resource class hands its ids to the resource classes of the libraries it uses.
		public static void UpdateIdValues ()
		{
			if (updated)
				return;
			updated = true;
			var resource = Assembly.GetCallingAssembly ().GetTypes ().FirstOrDefault (t => t.Name == "Resource" && t.GetMethod ("UpdateIdValues") != null);
			if (resource != null)
				resource.GetMethod ("UpdateIdValues").Invoke (null, null);
		}
	}
}

namespace Android.Graphics
{
	/// <summary>
	/// Holds only a name in this stub, unlike Android's Color, which holds alpha, red, green and
	/// blue bytes.
	/// </summary>
	public struct Color
	{
		internal string name;

		public static Color Red {
			get { return new Color { name = "red" }; }
		}

		public static Color Green {
			get { return new Color { name = "green" }; }
		}
	}

	public class Bitmap
	{
		public int Width { get; internal set; }
		public int Height { get; internal set; }
	}

	public static class BitmapFactory
	{
		// Reads the size from a PNG header; other data is not an image here.
		public static Bitmap DecodeByteArray (byte[] data, int offset, int length)
		{
			if (length < 24 || data [offset + 1] != 'P' || data [offset + 2] != 'N' || data [offset + 3] != 'G')
				return null;
			return new Bitmap { Width = BigEndian (data, offset + 16), Height = BigEndian (data, offset + 20) };
		}

		static int BigEndian (byte[] data, int at)
		{
			return data [at] << 24 | data [at + 1] << 16 | data [at + 2] << 8 | data [at + 3];
		}
	}
}

namespace Android.Locations
{
	using Android.OS;

	public enum Availability
	{
		OutOfService,
		TemporarilyUnavailable,
		Available
	}

	public interface ILocationListener
	{
		void OnLocationChanged (Location location);
		void OnProviderDisabled (string provider);
		void OnProviderEnabled (string provider);
		void OnStatusChanged (string provider, Availability status, Bundle extras);
	}

	public class Location
	{
		public double Latitude { get; internal set; }
		public double Longitude { get; internal set; }
		public float Speed { get; internal set; }
	}

	public class LocationManager
	{
		public const string GpsProvider = "gps";
		internal bool gpsEnabled = true;
		internal readonly List<ILocationListener> listeners = new List<ILocationListener> ();

		/// <summary>
		/// Only the gps provider can be enabled in this stub; Android also knows other providers,
		/// such as network.
		/// </summary>
		public bool IsProviderEnabled (string provider)
		{
			return provider == GpsProvider && gpsEnabled;
		}

		/// <summary>
		/// The provider, minimum time and minimum distance are ignored here. Android uses them to
		/// choose and throttle updates, while this stub hands each fix to every listener.
		/// </summary>
		public void RequestLocationUpdates (string provider, long minTime, float minDistance, ILocationListener listener)
		{
			lock (listeners)
				if (!listeners.Contains (listener))
					listeners.Add (listener);
		}

		public void RemoveUpdates (ILocationListener listener)
		{
			lock (listeners)
				listeners.Remove (listener);
		}

		internal void Fix (double latitude, double longitude, float speed)
		{
			ILocationListener[] current;
			lock (listeners)
				current = listeners.ToArray ();
			foreach (var listener in current)
				listener.OnLocationChanged (new Location { Latitude = latitude, Longitude = longitude, Speed = speed });
		}
	}
}

// Namespaces the app names only in a using directive.
namespace Android.Net { class NetPlaceholder { } }
namespace Android.Graphics.Drawables { class DrawablesPlaceholder { } }
namespace Android.Util { class UtilPlaceholder { } }
namespace Android.Telephony { class TelephonyPlaceholder { } }
namespace Android.Provider { class ProviderPlaceholder { } }
namespace Android.Database { class DatabasePlaceholder { } }
namespace Android.Database.Sqlite { class SqlitePlaceholder { } }
namespace Android.Support.V4.App { class SupportPlaceholder { } }
namespace Android.Preferences { class PreferencesPlaceholder { } }
namespace Android.Gms.Common { class CommonPlaceholder { } }
