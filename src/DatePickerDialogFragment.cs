/*
 * Shows an Android date picker preset to a given date and passes the chosen date to the supplied
 * listener.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;

namespace TelleTia.Android
{
	public class DatePickerDialogFragment : DialogFragment
	{
		readonly Context _context;
		DateTime _date;
		readonly DatePickerDialog.IOnDateSetListener _listener;

		// The system recreates the fragment through this constructor, after a rotation for example.
		public DatePickerDialogFragment() : this(null, DateTime.Today, null)
		{
		}

		public DatePickerDialogFragment(Context context, DateTime date, DatePickerDialog.IOnDateSetListener listener) 
		{
			_context = context;
			_date = date;
			_listener = listener;
		}

		public override Dialog OnCreateDialog(Bundle savedInstanceState)
		{
			// Android counts months from zero, so March (3) is passed as 2. After recreation, the
			// context is null and the hosting Activity is used.
			var dialog = new DatePickerDialog(_context ?? Activity, _listener, _date.Year, _date.Month - 1, _date.Day);
			return dialog;
		}
	}
}
