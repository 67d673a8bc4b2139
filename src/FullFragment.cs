/*
 * Shows a form prefilled with a phone number and name from GetData, plus date and time pickers.
 * The next button checks that the name is not empty and the phone text is exactly ten characters,
 * and shows an OK dialog when either check fails. Otherwise it copies the name, the number and a
 * pickup time into static fields on FullCreateActivity and starts Full2Activity. The pickup time
 * is first built as text in the static selectedTime, then parsed and passed to GetData.RoundUp.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace TelleTia.Android
{
	class FullFragment : Fragment
	{
		private Button nextButton;
		private EditText tbPhoneNumber;
		private EditText tbUserName;
		private DatePicker datePicker;
		private TimePicker timePicker;
		private Button dateButton;
		private DateTime date;
		/// <summary>
		/// Static, so other classes can read it without an instance; it is rewritten on each click
		/// that passes both checks.
		/// </summary>
		public static string selectedTime;



		public FullFragment()
		{
		}

		public override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);
		}
		const int DATE_DIALOG_ID = 0;
		public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			base.OnCreateView (inflater, container, savedInstanceState);
			var view = inflater.Inflate (Resource.Layout.profileFull, container, false);
			nextButton = view.FindViewById<Button>(Resource.Id.btnNext);
			tbPhoneNumber = view.FindViewById<EditText> (Resource.Id.tbPhoneFull);
			tbUserName = view.FindViewById<EditText> (Resource.Id.tbNameFull);
			datePicker = view.FindViewById<DatePicker> (Resource.Id.datePicker);
			timePicker = view.FindViewById<TimePicker> (Resource.Id.timePicker);
			tbPhoneNumber.Text = GetData.getNumber ();
			tbUserName.Text = GetData.getName ();
			nextButton.Click += delegate {
				if(tbUserName.Text == string.Empty)
				{
					var builder = new global::Android.App.AlertDialog.Builder (this.Activity);
					builder.SetMessage ("Please enter a name.");
					builder.SetNeutralButton ("OK", delegate (object sender, DialogClickEventArgs e) {
					});
					builder.Create ().Show ();

				} else if (tbPhoneNumber.Text.Length < 10 || tbPhoneNumber.Text.Length > 10) {
					var builder = new global::Android.App.AlertDialog.Builder (this.Activity);
					builder.SetMessage ("Your phone number must be 10 digits long.(please include area code)");
					builder.SetNeutralButton ("OK", delegate (object sender, DialogClickEventArgs e) {
					});
					builder.Create ().Show ();
				} else {
					FullCreateActivity.fullPassengerName = tbUserName.Text;
					FullCreateActivity.fullPassengerNumber = tbPhoneNumber.Text;

					// DatePicker.Month is zero-based, hence the +1 (index 2 becomes "3"); neither
					// month, day nor minute is zero-padded, so 9:07 is written as "9:7".
					selectedTime = datePicker.Year + "-" + (datePicker.Month + 1) + "-" + datePicker.DayOfMonth + " " + timePicker.CurrentHour + ":" + timePicker.CurrentMinute;
					// The parsed text is marked as local time, so ToLocalTime leaves it unshifted
					// before GetData.RoundUp receives it with a span of minus five minutes.
					FullCreateActivity.fullPUTime = GetData.RoundUp(DateTime.SpecifyKind(DateTime.Parse(selectedTime), DateTimeKind.Local).ToLocalTime(), TimeSpan.FromMinutes(-5));
					var myIntent = new Intent (global::Android.App.Application.Context, typeof(Full2Activity));
					StartActivity (myIntent);
				}
			};		

			return view;
		}			
		void UpdateDisplay()
		{


		}
	}
}
