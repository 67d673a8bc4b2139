// Stand-in for Google Play services' maps (Android.Gms.Maps, Android.Gms.Maps.Model): a map that keeps
// the camera and markers it is given, so the screen can show them. Nothing is drawn.
using System.Collections.Generic;
using Android.App;

namespace Android.Gms.Maps.Model
{
	public class LatLng
	{
		public readonly double Latitude, Longitude;

		public LatLng (double latitude, double longitude)
		{
			Latitude = latitude;
			Longitude = longitude;
		}

		public override string ToString ()
		{
			return Latitude.ToString (System.Globalization.CultureInfo.InvariantCulture) + ", " + Longitude.ToString (System.Globalization.CultureInfo.InvariantCulture);
		}
	}

	public class CameraPosition
	{
		internal LatLng target;
		internal float zoom;

		public static Builder InvokeBuilder ()
		{
			return new Builder ();
		}

		public class Builder
		{
			readonly CameraPosition position = new CameraPosition ();

			public Builder Target (LatLng location)
			{
				position.target = location;
				return this;
			}

			public Builder Zoom (float zoom)
			{
				position.zoom = zoom;
				return this;
			}

			/// <summary>
			/// Bearing and tilt are dropped in this stub, unlike the maps library, whose camera
			/// position keeps both.
			/// </summary>
			public Builder Bearing (float bearing)
			{
				return this;
			}

			public Builder Tilt (float tilt)
			{
				return this;
			}

			public CameraPosition Build ()
			{
				return position;
			}
		}
	}

	public class MarkerOptions
	{
		internal LatLng position;
		internal string title;

		public MarkerOptions SetPosition (LatLng latlng)
		{
			position = latlng;
			return this;
		}

		public MarkerOptions SetTitle (string title)
		{
			this.title = title;
			return this;
		}
	}
}

namespace Android.Gms.Maps
{
	using Android.Gms.Maps.Model;

	public class GoogleMap
	{
		public const int MapTypeNormal = 1;
		internal CameraPosition camera;
		internal readonly List<MarkerOptions> markers = new List<MarkerOptions> ();

		public void Clear ()
		{
			markers.Clear ();
		}

		public void MoveCamera (CameraUpdate update)
		{
			camera = update.position;
		}

		public void AddMarker (MarkerOptions options)
		{
			markers.Add (options);
		}
	}

	public class CameraUpdate
	{
		internal CameraPosition position;
	}

	public static class CameraUpdateFactory
	{
		public static CameraUpdate NewCameraPosition (CameraPosition cameraPosition)
		{
			return new CameraUpdate { position = cameraPosition };
		}
	}

	public class GoogleMapOptions
	{
		public GoogleMapOptions InvokeMapType (int mapType)
		{
			return this;
		}

		public GoogleMapOptions InvokeZoomControlsEnabled (bool enabled)
		{
			return this;
		}
	}

	public class MapFragment : Fragment
	{
		public GoogleMap Map { get; } = new GoogleMap ();

		/// <summary>
		/// The options are ignored here, so map type and zoom controls have no effect.
		/// </summary>
		public static MapFragment NewInstance (GoogleMapOptions options)
		{
			return new MapFragment ();
		}
	}
}
