// Stand-in for Mono.Android's views and widgets (Android.Views, Android.Views.InputMethods,
// Android.Text, Android.Widget): only the members the app calls. Layouts are read by Android.Host.Phone.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Host;

namespace Android.Views
{
	/// <summary>
	/// Android's ViewStates also has Gone, which this stub lacks, so only Visible and Invisible can
	/// be set.
	/// </summary>
	public enum ViewStates
	{
		Visible = 0,
		Invisible = 4
	}

	public class View
	{
		internal ViewGroup parent;
		internal Fragment fragment;
		internal string layout, kind;

		public int Id { get; internal set; }
		public ViewStates Visibility { get; set; }
		public bool Enabled { get; set; } = true;

		public event EventHandler Click;

		public object WindowToken {
			get { return Phone.Current; }
		}

		public T FindViewById<T> (int id) where T : View
		{
			return All ().OfType<T> ().FirstOrDefault (v => v.Id == id);
		}

		internal virtual IEnumerable<View> All ()
		{
			yield return this;
		}

		internal virtual void Tap ()
		{
			if (Click != null)
				Click (this, EventArgs.Empty);
		}
	}

	public class ViewGroup : View
	{
		internal readonly List<View> children = new List<View> ();

		internal void AddView (View child)
		{
			child.parent = this;
			children.Add (child);
		}

		internal void RemoveView (View child)
		{
			children.Remove (child);
			child.parent = null;
		}

		internal override IEnumerable<View> All ()
		{
			yield return this;
			foreach (var child in children.ToList ())
				foreach (var v in child.All ())
					yield return v;
		}
	}

	public class LayoutInflater
	{
		/// <summary>
		/// The root and attachToRoot arguments are ignored. In Android, a true attachToRoot adds
		/// the inflated view to root.
		/// </summary>
		public View Inflate (int resource, ViewGroup root, bool attachToRoot)
		{
			return Phone.Current.Inflate (resource);
		}
	}
}

namespace Android.Views.InputMethods
{
	public enum HideSoftInputFlags
	{
		NotAlways = 2
	}

	public class InputMethodManager
	{
		public bool HideSoftInputFromWindow (object windowToken, HideSoftInputFlags flags)
		{
			return windowToken != null;
		}
	}
}

namespace Android.Text
{
	public class TextChangedEventArgs : EventArgs
	{
	}
}

namespace Android.Widget
{
	using Android.Views;
	using Android.Text;

	public class TextView : View
	{
		string text = string.Empty;
		internal Color? color;

		public string Hint { get; set; }

		public string Text {
			get { return text; }
			set {
				text = value ?? string.Empty;
				if (TextChanged != null)
					TextChanged (this, new TextChangedEventArgs ());
			}
		}

		public event EventHandler<TextChangedEventArgs> TextChanged;

		public void SetTextColor (Color color)
		{
			this.color = color;
		}
	}

	public class Button : TextView
	{
	}

	public class EditText : TextView
	{
	}

	public class CompoundButton : Button
	{
		public bool Checked { get; set; }

		internal override void Tap ()
		{
			Toggle ();
			base.Tap ();
		}

		internal virtual void Toggle ()
		{
			Checked = !Checked;
		}
	}

	public class CheckBox : CompoundButton
	{
	}

	public class RadioButton : CompoundButton
	{
		/// <summary>
		/// Any RadioButton siblings under the same parent are unchecked, whatever that parent is.
		/// In Android, only a RadioGroup keeps its radio buttons mutually exclusive.
		/// </summary>
		internal override void Toggle ()
		{
			foreach (var other in parent.children.OfType<RadioButton> ())
				other.Checked = other == this;
		}
	}

	public class RadioGroup : ViewGroup
	{
	}

	public class ImageView : View
	{
		internal Bitmap bitmap;

		public void SetImageBitmap (Bitmap bm)
		{
			bitmap = bm;
		}
	}

	public class RatingBar : View
	{
		public float Rating { get; set; }
	}

	public class DatePicker : View
	{
		public int Year { get; set; }
		public int Month { get; set; }
		public int DayOfMonth { get; set; }
	}

	public class TimePicker : View
	{
		public int CurrentHour { get; set; }
		public int CurrentMinute { get; set; }
	}

	public enum ChoiceMode
	{
		None,
		Single
	}

	public class ArrayAdapter
	{
		internal readonly IList items;

		public ArrayAdapter (Context context, int textViewResourceId, IList objects)
		{
			items = objects;
		}
	}

	public class ArrayAdapter<T> : ArrayAdapter
	{
		public ArrayAdapter (Context context, int textViewResourceId, IList<T> objects) : base (context, textViewResourceId, objects.ToList ())
		{
		}
	}

	public class AdapterView : ViewGroup
	{
		internal int checkedItem = -1;

		public ArrayAdapter Adapter { get; set; }

		public event EventHandler<ItemClickEventArgs> ItemClick;

		public object GetItemAtPosition (int position)
		{
			return Adapter.items [position];
		}

		internal void ClickItem (int position)
		{
			// The clicked position is recorded as checked whatever ChoiceMode is. In Android, a
			// list in ChoiceMode None records no checked item.
			checkedItem = position;
			if (ItemClick != null)
				ItemClick (this, new ItemClickEventArgs { Position = position });
		}

		public class ItemClickEventArgs : EventArgs
		{
			public int Position { get; internal set; }
		}
	}

	public class ListView : AdapterView
	{
		public ChoiceMode ChoiceMode { get; set; }
	}

	public class AutoCompleteTextView : EditText
	{
		public ArrayAdapter Adapter { get; set; }

		public event EventHandler<AdapterView.ItemClickEventArgs> ItemClick;

		internal void ClickItem (int position)
		{
			Text = Adapter.items [position].ToString ();
			if (ItemClick != null)
				ItemClick (this, new AdapterView.ItemClickEventArgs { Position = position });
		}
	}

	public enum ToastLength
	{
		Short,
		Long
	}

	public class Toast
	{
		string text;

		/// <summary>
		/// The context and duration are ignored: the host just receives the text, while Android
		/// shows the toast for a short or long time.
		/// </summary>
		public static Toast MakeText (Context context, string text, ToastLength duration)
		{
			return new Toast { text = text };
		}

		public void Show ()
		{
			Phone.Current.Toast (text);
		}
	}
}
