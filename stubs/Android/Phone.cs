// The small runtime that plays the phone for the Android stand-in: one UI thread, the activity stack,
// layouts read from the app's Resources/layout (built into the app's assembly), dialogs, toasts, GPS fixes, the device's typed commands
// and the screen they print. Not part of Android's API; the device (stubs/Device) and the tests drive it.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Android.Gms.Maps;
using Android.Locations;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;

namespace Android.Host
{
	public class Phone : MarshalByRefObject
	{
		// The setting that sends the app's https:// requests, and the face card images, to the server stand-in.
		public const string ServerSetting = "TELLETIA_SERVER";
		static readonly XNamespace android = "http://schemas.android.com/apk/res/android";

		internal static Phone Current;
		readonly BlockingCollection<Action> queue = new BlockingCollection<Action> ();
		readonly List<Activity> stack = new List<Activity> ();
		readonly List<Dialog> dialogs = new List<Dialog> ();
		readonly List<string> toasts = new List<string> ();
		readonly LocationManager location = new LocationManager ();
		readonly InputMethodManager input = new InputMethodManager ();
		Thread ui;
		int pending;
		Type resource;
		Assembly app;
		string note, crash;

		public bool Ended { get; private set; }

		public override object InitializeLifetimeService ()
		{
			return null;
		}

		// Starts the activity of the app that is marked MainLauncher and returns the first screen.
		public string Start (string appAssembly)
		{
			Current = this;
			app = Assembly.Load (appAssembly);
			var launcher = app.GetTypes ().First (t => t.GetCustomAttributes<ActivityAttribute> ().Any (a => a.MainLauncher));
			resource = app.GetType (launcher.Namespace + ".Resource");
			if (Environment.GetEnvironmentVariable (ServerSetting) != null) {
				WebRequest.RegisterPrefix ("https://", new ToServer ());
				WebRequest.RegisterPrefix ("http://facecards.example/", new ToServer ());
			}
			ui = new Thread (Loop) { IsBackground = true, Name = "ui" };
			ui.Start ();
			Launch (launcher);
			return Wait ();
		}

		public void Stop ()
		{
			Post (End);
			Wait ();
			queue.CompleteAdding ();
		}

		// Runs one of the device's commands and returns the screen after it.
		public string Run (string line)
		{
			var part = line.Trim ().Split (new[] { ' ' }, 3);
			string arg = part.Length > 1 ? part [1] : "", rest = part.Length > 2 ? part [2] : "";
			string all = part.Length > 1 ? line.Trim ().Substring (part [0].Length + 1) : "";
			switch (part [0]) {
			case "screen":
				break;
			case "type":
				Command (() => {
					var view = Find<TextView> (arg);
					Top.focus = view;
					view.Text = rest;
				});
				break;
			case "tap":
				Command (() => {
					var view = Find<View> (arg);
					if (view.Visibility != ViewStates.Visible || !view.Enabled)
						throw new CommandError (arg + " is hidden or disabled");
					view.Tap ();
				});
				break;
			case "item":
				Command (() => {
					var view = Find<View> (arg);
					int n = int.Parse (rest);
					var adapter = AdapterOf (view);
					if (adapter == null || n < 0 || n >= adapter.items.Count)
						throw new CommandError (arg + " has no item " + rest);
					if (view is AdapterView)
						((AdapterView)view).ClickItem (n);
					else {
						Top.focus = view;
						((AutoCompleteTextView)view).ClickItem (n);
					}
				});
				break;
			case "tab":
				Command (() => {
					var tabs = Top.ActionBar.tabs;
					int n = int.Parse (arg);
					if (n < 0 || n >= tabs.Count)
						throw new CommandError ("no tab " + arg);
					Top.ActionBar.Select (tabs [n]);
				});
				break;
			case "press":
				Command (() => {
					var dialog = Dialog<AlertDialog> ();
					var button = dialog.buttons.FirstOrDefault (b => b.Key == all);
					if (button.Key == null)
						throw new CommandError ("no button " + all);
					Dismiss (dialog);
					if (button.Value != null)
						button.Value (dialog, new Content.DialogClickEventArgs ());
				});
				break;
			case "date":
				Command (() => {
					var dialog = Dialog<DatePickerDialog> ();
					var date = DateTime.ParseExact (arg, "yyyy-MM-dd", CultureInfo.InvariantCulture);
					Dismiss (dialog);
					dialog.Set (date.Year, date.Month - 1, date.Day);
				});
				break;
			case "time":
				Command (() => {
					var dialog = Dialog<TimePickerDialog> ();
					var time = TimeSpan.ParseExact (arg, "h\\:mm", CultureInfo.InvariantCulture);
					Dismiss (dialog);
					dialog.Set (time.Hours, time.Minutes);
				});
				break;
			case "rate":
				Command (() => Find<RatingBar> (arg).Rating = float.Parse (rest, CultureInfo.InvariantCulture));
				break;
			case "fix":
				var fix = all.Split (' ').Select (x => double.Parse (x, CultureInfo.InvariantCulture)).ToArray ();
				Command (() => location.Fix (fix [0], fix [1], fix.Length > 2 ? (float)fix [2] : 0));
				break;
			case "gps":
				location.gpsEnabled = arg == "on";
				break;
			case "back":
				Command (() => {
					lock (dialogs)
						if (dialogs.Count > 0) {
							dialogs.RemoveAt (dialogs.Count - 1);
							return;
						}
					Top.OnBackPressed ();
				});
				break;
			case "wait":
				Thread.Sleep ((int)(double.Parse (arg, CultureInfo.InvariantCulture) * 1000));
				break;
			default:
				note = "unknown command: " + line;
				break;
			}
			return Wait ();
		}

		Activity Top {
			get { return stack.LastOrDefault (); }
		}

		internal void Post (Action action)
		{
			Interlocked.Increment (ref pending);
			queue.Add (action);
		}

		internal void RunOnUiThread (Action action)
		{
			if (Thread.CurrentThread == ui)
				action ();
			else
				Post (action);
		}

		void Loop ()
		{
			foreach (var action in queue.GetConsumingEnumerable ()) {
				try {
					action ();
				} catch (Exception e) {
					crash = e.ToString ();
					End ();
				} finally {
					Interlocked.Decrement (ref pending);
				}
			}
		}

		void Command (Action action)
		{
			Post (() => {
				if (Ended)
					return;
				try {
					action ();
				} catch (CommandError e) {
					note = e.Message;
				}
			});
		}

		class CommandError : Exception
		{
			public CommandError (string message) : base (message)
			{
			}
		}

		// Waits until the UI thread has been idle for a moment and no progress dialog is open (30 s at most).
		string Wait ()
		{
			var until = DateTime.Now.AddSeconds (30);
			for (int quiet = 0; quiet < 4 && DateTime.Now < until;) {
				Thread.Sleep (50);
				bool busy;
				lock (dialogs)
					busy = pending > 0 || dialogs.OfType<ProgressDialog> ().Any ();
				quiet = busy ? 0 : quiet + 1;
			}
			string screen = null;
			var done = new ManualResetEventSlim ();
			Post (() => {
				screen = Draw ();
				done.Set ();
			});
			return done.Wait (10000) ? screen : "(the UI thread is busy)";
		}

		internal void Launch (Type type)
		{
			Post (() => {
				if (Ended)
					return;
				// The covered activity is only paused here; Android would also stop it, a step
				// this stub has no callback for.
				if (Top != null && Top.resumed)
					Top.Pause ();
				var activity = (Activity)Activator.CreateInstance (type);
				stack.Add (activity);
				activity.Create ();
				activity.Resume ();
			});
		}

		internal void Finish (Activity activity)
		{
			Post (() => {
				int at = stack.IndexOf (activity);
				if (at < 0)
					return;
				if (activity.resumed)
					activity.Pause ();
				stack.RemoveAt (at);
				activity.Destroy ();
				if (stack.Count == 0)
					End ();
				else if (!Top.resumed)
					Top.Resume ();
			});
		}

		void End ()
		{
			var left = stack.AsEnumerable ().Reverse ().ToList ();
			stack.Clear ();
			Ended = true;
			foreach (var activity in left) {
				if (activity.resumed)
					activity.Pause ();
				activity.Destroy ();
			}
		}

		internal void Show (Dialog dialog)
		{
			lock (dialogs)
				dialogs.Add (dialog);
		}

		internal void Dismiss (Dialog dialog)
		{
			lock (dialogs)
				dialogs.Remove (dialog);
		}

		T Dialog<T> () where T : Dialog
		{
			lock (dialogs) {
				var dialog = dialogs.LastOrDefault (d => !(d is ProgressDialog)) as T;
				if (dialog == null)
					throw new CommandError ("no " + typeof(T).Name + " is open");
				return dialog;
			}
		}

		internal void Toast (string text)
		{
			lock (toasts)
				toasts.Add (text);
		}

		internal object GetSystemService (string name)
		{
			return name == Content.Context.LocationService ? location : name == Content.Context.InputMethodService ? (object)input : null;
		}

		T Find<T> (string idName) where T : View
		{
			var field = resource.GetNestedType ("Id").GetField (idName);
			var view = field == null ? null : Top.FindViewById<T> ((int)field.GetRawConstantValue ());
			if (view == null)
				throw new CommandError ("no " + typeof(T).Name + " " + idName + " on this screen");
			return view;
		}

		string Name (string kind, int value)
		{
			var field = resource.GetNestedType (kind).GetFields ().FirstOrDefault (f => f.IsLiteral && (int)f.GetRawConstantValue () == value);
			return field == null ? null : field.Name;
		}

		internal View Inflate (int layout)
		{
			var name = Name ("Layout", layout);
			View root;
			using (var layoutFile = app.GetManifestResourceStream ("layout/" + name + ".axml"))
				root = Build (XElement.Load (layoutFile));
			root.layout = name;
			return root;
		}

		View Build (XElement element)
		{
			// Tags with no matching widget class become a plain ViewGroup here, whereas Android's
			// layout inflater throws for an unknown view class.
			var type = typeof(View).Assembly.GetType ("Android.Widget." + element.Name.LocalName) ?? typeof(ViewGroup);
			var view = (View)Activator.CreateInstance (type);
			view.kind = element.Name.LocalName;
			Func<string, string> attribute = name => (string)element.Attribute (android + name);
			var id = attribute ("id");
			if (id != null)
				view.Id = (int)resource.GetNestedType ("Id").GetField (id.Substring (id.IndexOf ('/') + 1)).GetRawConstantValue ();
			var text = view as TextView;
			if (text != null) {
				text.Text = attribute ("text");
				text.Hint = attribute ("hint");
			}
			// Only "invisible" hides a view in this stub; "gone", which Android also hides, leaves
			// the view visible here.
			if (attribute ("visibility") == "invisible")
				view.Visibility = ViewStates.Invisible;
			view.Enabled = attribute ("enabled") != "false";
			var check = view as CompoundButton;
			if (check != null)
				check.Checked = attribute ("checked") == "true";
			foreach (var child in element.Elements ())
				((ViewGroup)view).AddView (Build (child));
			return view;
		}

		string Draw ()
		{
			var screen = new StringBuilder ();
			if (note != null)
				screen.AppendLine ("! " + note);
			note = null;
			if (crash != null)
				screen.AppendLine ("CRASH: " + crash);
			if (Ended)
				screen.AppendLine ("(the app has ended)");
			else {
				screen.AppendLine (Top.GetType ().Name + " (" + Top.content.layout + ")");
				var bar = Top.ActionBar;
				if (bar.tabs.Count > 0)
					screen.AppendLine ("tabs: " + string.Join (" | ", bar.tabs.Select (t => (t == bar.selected ? "*" : "") + (t.text ?? "(no label)") + " [" + Name ("Drawable", t.icon) + "]")));
				Draw (screen, Top.content);
			}
			lock (dialogs)
				foreach (var dialog in dialogs) {
					var date = dialog as DatePickerDialog;
					var time = dialog as TimePickerDialog;
					var alert = (AlertDialog)dialog;
					if (date != null)
						screen.AppendLine ("date picker: " + date.date.ToString ("yyyy-MM-dd"));
					else if (time != null)
						screen.AppendLine ("time picker: " + time.hour + ":" + time.minute.ToString ("00"));
					else
						screen.AppendLine ((dialog is ProgressDialog ? "progress: " : "dialog: ") + alert.message + string.Concat (alert.buttons.Select (b => " [" + b.Key + "]")));
				}
			lock (toasts) {
				foreach (var toast in toasts)
					screen.AppendLine ("toast: " + toast);
				toasts.Clear ();
			}
			return screen.ToString ();
		}

		void Draw (StringBuilder screen, View view)
		{
			if (view.fragment != null && view.layout != null)
				screen.AppendLine ("[" + view.fragment.GetType ().Name + " (" + view.layout + ")]");
			var name = view.Id == 0 ? null : Name ("Id", view.Id);
			if (name != null) {
				var line = new StringBuilder ("  " + name + " " + view.kind);
				var text = view as TextView;
				if (text != null)
					line.Append (text.Text != "" ? " \"" + text.Text + "\"" : text.Hint != null ? " (" + text.Hint + ")" : "");
				if (text != null && text.color != null)
					line.Append (" " + text.color.Value.name);
				if (view is CompoundButton && ((CompoundButton)view).Checked)
					line.Append (" checked");
				if (view.Visibility != ViewStates.Visible)
					line.Append (" hidden");
				if (!view.Enabled)
					line.Append (" disabled");
				if (view is RatingBar)
					line.Append (" " + ((RatingBar)view).Rating + " stars");
				if (view is ImageView) {
					var bitmap = ((ImageView)view).bitmap;
					line.Append (bitmap == null ? " no image" : " image " + bitmap.Width + "x" + bitmap.Height);
				}
				var map = Top.FragmentManager.added.OfType<MapFragment> ().LastOrDefault (f => f.containerId == view.Id);
				if (map != null) {
					var camera = map.Map.camera;
					line.Append (camera == null ? " map" : " map camera " + camera.target + " zoom " + camera.zoom);
					foreach (var marker in map.Map.markers)
						line.Append ("; marker \"" + marker.title + "\" " + marker.position);
				}
				screen.AppendLine (line.ToString ());
				var list = view as AdapterView;
				var adapter = AdapterOf (view);
				if (adapter != null)
					for (int i = 0; i < adapter.items.Count; i++)
						screen.AppendLine ("    " + i + ". " + adapter.items [i] + (list != null && list.checkedItem == i ? " (chosen)" : ""));
			}
			var group = view as ViewGroup;
			if (group != null && view.Visibility == ViewStates.Visible)
				foreach (var child in group.children)
					Draw (screen, child);
		}

		// The items of a list or of a text box's suggestions.
		static ArrayAdapter AdapterOf (View view)
		{
			var list = view as AdapterView;
			var box = view as AutoCompleteTextView;
			return list != null ? list.Adapter : box != null ? box.Adapter : null;
		}

		// Sends a request of the app to the server stand-in named by the setting, keeping its path and query.
		class ToServer : IWebRequestCreate
		{
			public WebRequest Create (Uri uri)
			{
				return WebRequest.CreateDefault (new Uri (Environment.GetEnvironmentVariable (ServerSetting).TrimEnd ('/') + uri.PathAndQuery));
			}
		}
	}
}
