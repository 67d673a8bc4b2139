/*
 * Collects the passenger name, phone number and pickup date and time for a reservation, then opens
 * the payment step. Name and phone start from GetData, and the pickup defaults to one hour from
 * now. The date and time buttons open picker dialogs whose callbacks update the date, hour and
 * minute fields and the button labels. On next, the inputs are validated in order. Once all pass,
 * they are written to static fields of FullCreateActivity, and then PaymentActivity or
 * NewCardActivity opens depending on whether a card is stored.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Provider;
using Android.Database;
using Android.Content.PM;


namespace TelleTia.Android
{
	[Activity (Label = "ezTaxi", MainLauncher = false, Icon = "@drawable/icon", ScreenOrientation = ScreenOrientation.Portrait)]			
	public class FullResActivity : Activity
	{

		private Button nextButton;		
		private Button backButton;
		
		private EditText tbPhoneNumber;
		private EditText tbUserName;
		
		private Button dateButton;
		private Button timeButton;
	    private DateTime date;
		
		private TextView tvPickupDate;
		private TextView tvPickupTime;		
		public static string selectedTime;
		
		const int DATE_DIALOG_ID = 0;
		const int TIME_DIALOG_ID = 1;
		private int hour;
		private int minute;
		
		/// <summary>
		/// Holds the most recently created instance so other code can reach this screen through a
		/// static field.
		/// </summary>
		public static Activity fullresActivity;
		
		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);
			fullresActivity = this;
			SetContentView (Resource.Layout.FullRes);
			
			nextButton = FindViewById<Button> (Resource.Id.fullres_button_next);		
			tbPhoneNumber = FindViewById<EditText>(Resource.Id.fullres_et_phonenumber);	
			tbUserName = FindViewById<EditText>(Resource.Id.fullres_et_username);	
			backButton = FindViewById<Button> (Resource.Id.facecard_button_back);	
			
			timeButton = FindViewById<Button> (Resource.Id.fullres_button_setTime);	
			dateButton = FindViewById<Button> (Resource.Id.fullres_button_setDate);
			
			tvPickupDate = FindViewById<TextView>(Resource.Id.fullres_tv_pickupdate_label);
			tvPickupTime = FindViewById<TextView>(Resource.Id.fullres_tv_pickuptime_label);

			if (LoginActivity.language == "spanish") {
				backButton.Text = "Atrás";
				nextButton.Text = "Siguiente";
				tbPhoneNumber.Hint = "Número de Teléfono";
				tbUserName.Hint = "Nombre del Pasajero";
				tvPickupDate.Text = "Fecha de Recogida";
				tvPickupTime.Text = "Hora de Recogida";
			}
			
			tbPhoneNumber.Text = GetData.getNumber();
			tbUserName.Text = GetData.getName();
			
			dateButton.Click += (sender, e) => {				
				ShowDialog (DATE_DIALOG_ID);
			};
			
 
            // The default pickup is one hour ahead, so past 23:00 it falls on the next day.
            date = DateTime.Now.AddHours(1).Date;
            // The "d" format is the current culture's short date, and the next-button handler
            // parses this label back with DateTime.Parse in the same culture.
            dateButton.Text = date.ToString("d");
 
            timeButton.Click += (sender, e) => {				
				ShowDialog (TIME_DIALOG_ID);
			};
            
            // Default pickup time is one hour ahead, on the default date above.
            hour = DateTime.Now.AddHours(1).Hour;
            minute = DateTime.Now.Minute;
            timeButton.Text = updateTime (hour, minute);
            
 			backButton.Click += (sender, e) => {				
					Finish();
			};
			
			nextButton.Click += (sender, e) => {
				// \w matches letters, digits and underscore, so a name that passes every check is
				// one word of at least three such characters. Example: "Jo" fails the length
				// check, "Ann Lee" the space check, and "Ann-Lee" the pattern check.
				Regex namePattern = new Regex("^\\w+$");
				if(tbUserName.Text.Length < 3){
	      	  		AlertDialog.Builder builder = new AlertDialog.Builder(this);
					builder.SetMessage("Please enter a name.(Must be at least 3 charactes)");
				
					builder.SetNeutralButton("OK", delegate {
						return;
					});
					AlertDialog alert = builder.Create();	
			
					alert.Show();	
				}				
				else if(tbUserName.Text.Contains(" ")){
				    AlertDialog.Builder builder = new AlertDialog.Builder(this);
					builder.SetMessage("Passenger name cannot have spaces.");
				
					builder.SetNeutralButton("OK", delegate {
						return;
					});
					AlertDialog alert = builder.Create();	
			
					alert.Show();	
				}
				else if(!namePattern.IsMatch(tbUserName.Text)){
				      AlertDialog.Builder builder = new AlertDialog.Builder(this);
					builder.SetMessage("Passenger name has invalid characters.");
				
					builder.SetNeutralButton("OK", delegate {
						return;
					});
					AlertDialog alert = builder.Create();	
			
					alert.Show();	
				}	
				else if(tbPhoneNumber.Text.Length < 10 || tbPhoneNumber.Text.Length > 10){
				    AlertDialog.Builder builder = new AlertDialog.Builder(this);
					builder.SetMessage("Your phone number must be 10 digits long.(please include area code)");
				
					builder.SetNeutralButton("OK", delegate {
						return;
					});
					AlertDialog alert = builder.Create();	
			
					alert.Show();	
				} 						
				else {					
					FullCreateActivity.fullPassengerName = tbUserName.Text;
					FullCreateActivity.fullPassengerNumber = tbPhoneNumber.Text;
					// The pickup time is rebuilt from the two button labels, a short date followed
					// by text such as "4:07 PM", and passed to GetData.RoundUp with a five-minute
					// step.
					selectedTime = dateButton.Text + " " + timeButton.Text;
					FullCreateActivity.fullPUTime = GetData.RoundUp(DateTime.Parse(selectedTime), TimeSpan.FromMinutes(5));
					
					if (GetData.doesHaveCard()) {
						Intent intent = new Intent(Application.Context, typeof(PaymentActivity));
						StartActivity(intent);		
					}else {
						Intent intent = new Intent(Application.Context, typeof(NewCardActivity));
						StartActivity(intent);	
					}
				}
			
			};
	
		}
		protected override Dialog OnCreateDialog (int id)
		{
			switch (id) {
				case DATE_DIALOG_ID:
					// DatePickerDialog takes a zero-based month, so month 3 is passed as 2.
					DatePickerDialog dateD = new DatePickerDialog(this, HandleDateSet, date.Year, date.Month - 1, date.Day);

					return dateD;				    
				case TIME_DIALOG_ID:
				    // false selects the 12-hour picker, matching the AM/PM labels that updateTime
				    // produces.
				    return new TimePickerDialog (this, TimePickerCallBack, hour, minute, false);
				default:
				    // Ids other than the two dialog constants get no dialog.
				    return null;
			}
		}
 
        void HandleDateSet (object sender, DatePickerDialog.DateSetEventArgs e)
        {
            // Stores the picked day for the next dialog opening and for the next-button handler.
            date = e.Date;
            Button dateSelectButton = FindViewById<Button>(Resource.Id.fullres_button_setDate);
            dateSelectButton.Text = date.ToString("d");
        }
        
        void TimePickerCallBack (object sender, TimePickerDialog.TimeSetEventArgs e)
        {
		    // HourOfDay is 0 to 23 whatever the picker's display mode, which is the range
		    // updateTime expects.
		    hour = e.HourOfDay;
            minute = e.Minute;
            
            Button timeSelectButton = FindViewById<Button>(Resource.Id.fullres_button_setTime);
            timeSelectButton.Text = updateTime(hour, minute);
	    }
	    
		 /// <summary>
		 /// Turns a 24-hour hour and a minute into 12-hour text. Examples: 0,5 gives "12:05 AM";
		 /// 12,30 gives "12:30 PM"; 13,0 gives "1:00 PM"; 9,45 gives "9:45 AM". Minutes are
		 /// zero-padded, hours are not.
		 /// </summary>
		 private String updateTime (int hours, int mins)
	    {
	    	string temptime = string.Empty;
	    	string amPM = string.Empty;
	    	
	    	if (hours > 12)
			{
				hours -= 12;
				amPM = "PM";
			}
			else if (hours == 0)
			{
				hours += 12;
				amPM = "AM";
			}
			else if (hours == 12)
				amPM = "PM";
			else
				amPM = "AM";
			
			String minutes = string.Empty;
			if (mins < 10)
				minutes = "0" + mins;
			else
				minutes = mins.ToString();
				
			temptime = hours + ":" + minutes + " " + amPM;

		    return temptime;
        }		
	    
	}

}
