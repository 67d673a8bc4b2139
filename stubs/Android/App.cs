// Stand-in for the Android.App namespace of Mono.Android: activities, fragments, the action bar and
// dialogs, with only the members the app calls. The phone they run on is Android.Host.Phone.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Host;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.App
{
	[AttributeUsage (AttributeTargets.Class)]
	public class ActivityAttribute : Attribute
	{
		public string Label { get; set; }
		public bool MainLauncher { get; set; }
		public string Icon { get; set; }
		public ScreenOrientation ScreenOrientation { get; set; }
	}

	public class Application : Context
	{
		public static Context Context { get; } = new Application ();
	}

	public class Activity : Context
	{
		internal View content;
		internal View focus;
		internal bool resumed;
		ActionBar actionBar;
		FragmentManager fragmentManager;

		public ActionBar ActionBar {
			get { return actionBar ?? (actionBar = new ActionBar (this)); }
		}

		public FragmentManager FragmentManager {
			get { return fragmentManager ?? (fragmentManager = new FragmentManager (this)); }
		}

		public View CurrentFocus {
			get { return focus; }
		}

		protected virtual void OnCreate (Bundle savedInstanceState)
		{
		}

		protected virtual void OnResume ()
		{
		}

		protected virtual void OnPause ()
		{
		}

		protected virtual void OnDestroy ()
		{
		}

		protected virtual Dialog OnCreateDialog (int id)
		{
			return null;
		}

		public virtual void OnBackPressed ()
		{
			Finish ();
		}

		public void SetContentView (int layoutResID)
		{
			content = Phone.Current.Inflate (layoutResID);
			focus = content.All ().FirstOrDefault (v => v is EditText);
		}

		public T FindViewById<T> (int id) where T : View
		{
			return content == null ? null : content.FindViewById<T> (id);
		}

		public void StartActivity (Intent intent)
		{
			Phone.Current.Launch (intent.Type);
		}

		public void Finish ()
		{
			Phone.Current.Finish (this);
		}

		public void RunOnUiThread (Action action)
		{
			Phone.Current.RunOnUiThread (action);
		}

		/// <summary>
		/// Android creates a managed dialog once per id and shows that same one again. This stub
		/// calls OnCreateDialog on every call and shows nothing when it returns null.
		/// </summary>
		public void ShowDialog (int id)
		{
			var dialog = OnCreateDialog (id);
			if (dialog != null)
				dialog.Show ();
		}

		internal void Create ()
		{
			OnCreate (null);
		}

		internal void Resume ()
		{
			resumed = true;
			OnResume ();
			foreach (var f in FragmentManager.added.ToList ())
				f.OnResume ();
		}

		internal void Pause ()
		{
			foreach (var f in FragmentManager.added.ToList ())
				f.OnPause ();
			resumed = false;
			OnPause ();
		}

		internal void Destroy ()
		{
			foreach (var f in FragmentManager.added.ToList ())
				FragmentManager.Detach (f);
			OnDestroy ();
		}
	}

	public class Fragment
	{
		internal Activity activity;
		internal int containerId;
		internal View view;

		public Activity Activity {
			get { return activity; }
		}

		public FragmentManager FragmentManager {
			get { return activity.FragmentManager; }
		}

		public virtual void OnCreate (Bundle savedInstanceState)
		{
		}

		public virtual View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			return null;
		}

		public virtual void OnResume ()
		{
		}

		public virtual void OnPause ()
		{
		}

		public virtual void OnDestroyView ()
		{
		}

		public void StartActivity (Intent intent)
		{
			activity.StartActivity (intent);
		}
	}

	public class DialogFragment : Fragment
	{
		/// <summary>
		/// Returns null in this stub, whereas Android's DialogFragment builds a plain Dialog by
		/// default. Adding a DialogFragment here shows no dialog.
		/// </summary>
		public virtual Dialog OnCreateDialog (Bundle savedInstanceState)
		{
			return null;
		}
	}

	public class FragmentManager
	{
		readonly Activity activity;
		internal readonly List<Fragment> added = new List<Fragment> ();

		internal FragmentManager (Activity activity)
		{
			this.activity = activity;
		}

		public Fragment FindFragmentById (int id)
		{
			return added.LastOrDefault (f => f.containerId == id);
		}

		public FragmentTransaction BeginTransaction ()
		{
			return new FragmentTransaction (this);
		}

		internal void Attach (int containerId, Fragment fragment)
		{
			var container = activity.FindViewById<ViewGroup> (containerId);
			fragment.activity = activity;
			fragment.containerId = containerId;
			added.Add (fragment);
			fragment.OnCreate (null);
			fragment.view = fragment.OnCreateView (new LayoutInflater (), container, null);
			if (fragment.view != null && container != null) {
				fragment.view.fragment = fragment;
				container.AddView (fragment.view);
			}
			if (activity.resumed)
				fragment.OnResume ();
		}

		internal void Detach (Fragment fragment)
		{
			if (!added.Remove (fragment))
				return;
			if (activity.resumed)
				fragment.OnPause ();
			fragment.OnDestroyView ();
			if (fragment.view != null && fragment.view.parent != null)
				fragment.view.parent.RemoveView (fragment.view);
		}
	}

	public class FragmentTransaction
	{
		readonly FragmentManager manager;
		readonly List<Action> steps = new List<Action> ();

		internal FragmentTransaction (FragmentManager manager)
		{
			this.manager = manager;
		}

		/// <summary>
		/// The tag is ignored in this stub, unlike Android, which records it for lookup by tag.
		/// </summary>
		public FragmentTransaction Add (int containerViewId, Fragment fragment, string tag)
		{
			steps.Add (() => manager.Attach (containerViewId, fragment));
			return this;
		}

		public FragmentTransaction Replace (int containerViewId, Fragment fragment)
		{
			steps.Add (() => {
				foreach (var f in manager.added.Where (f => f.containerId == containerViewId).ToList ())
					manager.Detach (f);
				manager.Attach (containerViewId, fragment);
			});
			return this;
		}

		public FragmentTransaction Remove (Fragment fragment)
		{
			steps.Add (() => manager.Detach (fragment));
			return this;
		}

		/// <summary>
		/// This always returns 0 here, whereas Android gives a negative number for a transaction
		/// not added to the back stack.
		/// </summary>
		public int Commit ()
		{
			Phone.Current.Post (() => steps.ForEach (step => step ()));
			return 0;
		}
	}

	public enum ActionBarNavigationMode
	{
		Standard,
		Tabs = 2
	}

	public class ActionBar
	{
		readonly Activity activity;
		internal readonly List<Tab> tabs = new List<Tab> ();
		internal Tab selected;

		internal ActionBar (Activity activity)
		{
			this.activity = activity;
		}

		public ActionBarNavigationMode NavigationMode { get; set; }

		public Tab NewTab ()
		{
			return new Tab ();
		}

		public void AddTab (Tab tab)
		{
			tabs.Add (tab);
			if (selected == null)
				Select (tab);
		}

		internal void Select (Tab tab)
		{
			var transaction = activity.FragmentManager.BeginTransaction ();
			var args = new TabEventArgs { FragmentTransaction = transaction };
			if (selected != null && selected.unselected != null)
				selected.unselected (selected, args);
			selected = tab;
			if (tab.selected != null)
				tab.selected (tab, args);
			transaction.Commit ();
		}

		public class Tab
		{
			internal string text;
			internal int icon;

			internal EventHandler<TabEventArgs> selected, unselected;

			public event EventHandler<TabEventArgs> TabSelected {
				add { selected += value; }
				remove { selected -= value; }
			}

			public event EventHandler<TabEventArgs> TabUnselected {
				add { unselected += value; }
				remove { unselected -= value; }
			}

			public Tab SetText (string text)
			{
				this.text = text;
				return this;
			}

			public Tab SetIcon (int resId)
			{
				icon = resId;
				return this;
			}
		}

		public class TabEventArgs : EventArgs
		{
			public FragmentTransaction FragmentTransaction { get; internal set; }
		}
	}

	public class Dialog
	{
		public void Show ()
		{
			Phone.Current.Show (this);
		}

		public void Dismiss ()
		{
			Phone.Current.Dismiss (this);
		}
	}

	public class AlertDialog : Dialog
	{
		internal string message;
		internal readonly List<KeyValuePair<string, EventHandler<DialogClickEventArgs>>> buttons = new List<KeyValuePair<string, EventHandler<DialogClickEventArgs>>> ();

		public class Builder
		{
			readonly AlertDialog dialog = new AlertDialog ();

			public Builder (Context context)
			{
			}

			public void SetMessage (string message)
			{
				dialog.message = message;
			}

			public void SetPositiveButton (string text, EventHandler<DialogClickEventArgs> handler)
			{
				dialog.buttons.Add (new KeyValuePair<string, EventHandler<DialogClickEventArgs>> (text, handler));
			}

			/// <summary>
			/// Negative and neutral buttons are kept here as further buttons in call order. Android
			/// places one of each kind and lets a later call replace it.
			/// </summary>
			public void SetNegativeButton (string text, EventHandler<DialogClickEventArgs> handler)
			{
				SetPositiveButton (text, handler);
			}

			public void SetNeutralButton (string text, EventHandler<DialogClickEventArgs> handler)
			{
				SetPositiveButton (text, handler);
			}

			/// <summary>
			/// Each call returns the same dialog in this stub, whereas Android builds a new one.
			/// </summary>
			public AlertDialog Create ()
			{
				return dialog;
			}
		}
	}

	public class ProgressDialog : AlertDialog
	{
		public static ProgressDialog Show (Context context, string title, string message, bool indeterminate)
		{
			// Title and message are merged into one line and the indeterminate flag is ignored
			// here; Android shows the title apart from the message.
			var dialog = new ProgressDialog { message = title + ": " + message };
			dialog.Show ();
			return dialog;
		}
	}

	public class DatePickerDialog : AlertDialog
	{
		internal readonly DateTime date;
		readonly EventHandler<DateSetEventArgs> handler;
		readonly IOnDateSetListener listener;

		public DatePickerDialog (Context context, EventHandler<DateSetEventArgs> callBack, int year, int monthOfYear, int dayOfMonth)
		{
			handler = callBack;
			date = new DateTime (year, monthOfYear + 1, dayOfMonth);
		}

		public DatePickerDialog (Context context, IOnDateSetListener listener, int year, int monthOfYear, int dayOfMonth)
			: this (context, (EventHandler<DateSetEventArgs>)null, year, monthOfYear, dayOfMonth)
		{
			this.listener = listener;
		}

		internal void Set (int year, int monthOfYear, int dayOfMonth)
		{
			if (handler != null)
				handler (this, new DateSetEventArgs { Date = new DateTime (year, monthOfYear + 1, dayOfMonth) });
			if (listener != null)
				listener.OnDateSet (null, year, monthOfYear, dayOfMonth);
		}

		public class DateSetEventArgs : EventArgs
		{
			public DateTime Date { get; internal set; }
		}

		public interface IOnDateSetListener
		{
			void OnDateSet (DatePicker view, int year, int monthOfYear, int dayOfMonth);
		}
	}

	public class TimePickerDialog : AlertDialog
	{
		internal readonly int hour, minute;
		readonly EventHandler<TimeSetEventArgs> handler;

		public TimePickerDialog (Context context, EventHandler<TimeSetEventArgs> callBack, int hourOfDay, int minute, bool is24HourView)
		{
			handler = callBack;
			hour = hourOfDay;
			this.minute = minute;
		}

		internal void Set (int hourOfDay, int minute)
		{
			handler (this, new TimeSetEventArgs { HourOfDay = hourOfDay, Minute = minute });
		}

		public class TimeSetEventArgs : EventArgs
		{
			public int HourOfDay { get; internal set; }
			public int Minute { get; internal set; }
		}
	}
}
