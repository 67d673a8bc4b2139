/*
 * Collects a pickup address, an optional destination, an optional extra request and a vehicle type
 * for a cab request, then copies them into FullCreateActivity's static fields and opens
 * FullResActivity. Each address button sets the static flags on AddressActivity or PreviousAddress
 * to say which end is being chosen, then starts that screen. The static fields newFromA, newToA,
 * pFromA and pToA are read in OnResume, which puts a non-empty value on its button, clears the
 * other button for that end and resets the field. The vehicle chosen in the list is kept in the
 * static vehicleType until Next is pressed.
 */
namespace TelleTia.Android
{
	using System;
	using System.Linq;
	using global::Android.App;
	using global::Android.Content;
	using global::Android.OS;
	using global::Android.Runtime;
	using global::Android.Views;
	using global::Android.Widget;
	 
	/// <summary>
	/// Use this Fragment to prompt users to input necessary information to create a cab request
	/// </summary>
	public class FullResFragment : Fragment {

		/// <summary>
		/// Typed addresses waiting to be shown. OnResume applies each one once and then sets it
		/// back to null.
		/// </summary>
		public static string newFromA, newToA;
		/// <summary>
		/// Addresses picked from earlier ones, applied and cleared by OnResume in the same way.
		/// </summary>
		public static string pFromA, pToA;

		public static bool fromAddressReceived, toAddressReceived;


		public static bool isReturning;

		Button tbNewAddress;
		Button tbPreviousAddress;
		Button tbNewToAddress;
		Button tbPreviousToAddress;
		EditText tbAdditional;
		ListView vehicleList;
		Button nextButton;
		Button backButton;
		TextView tvVehicle;

		/// <summary>
		/// Stays null until a list row is tapped. Because it is static, a choice made on one
		/// instance of this fragment is still there on later ones.
		/// </summary>
		public static string vehicleType;


		/// <summary>
		/// Overridden onCreate() method to call the base implementation only
		/// </summary>
		/// <param name="savedInstanceState">Saved instance state.</param>
		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);


		}

		/// <summary>
		/// Overridden onCreateView() method
		/// </summary>
		/// <returns>The create view.</returns>
		/// <param name="inflater">Inflater.</param>
		/// <param name="container">Container.</param>
		/// <param name="savedInstanceState">Saved instance state.</param>
		public override View OnCreateView(LayoutInflater inflater, ViewGroup container,
			Bundle savedInstanceState)
		{
			var view = inflater.Inflate(Resource.Layout.fullres, container, false);

			tbNewAddress = view.FindViewById<Button>(Resource.Id.tbNewFromAddress);
			tbPreviousAddress = view.FindViewById<Button>(Resource.Id.tbPreviousFromAddress);
			tbNewToAddress = view.FindViewById<Button>(Resource.Id.tbNewToAddress);
			tbPreviousToAddress = view.FindViewById<Button>(Resource.Id.tbPreviousToAddress);
			tbAdditional = view.FindViewById<EditText>(Resource.Id.tbSpecial);
			vehicleList = view.FindViewById<ListView>(Resource.Id.listview1);
			nextButton = view.FindViewById<Button>(Resource.Id.nextButton);
			tvVehicle = view.FindViewById<TextView> (Resource.Id.tvVehicleType);


			Intent addressIntent = new Intent (global::Android.App.Application.Context, typeof(AddressActivity));
			Intent previousIntent = new Intent (global::Android.App.Application.Context, typeof(PreviousAddress));


			// The single-choice row layout together with ChoiceMode.Single shows a checked mark on
			// just one vehicle at a time.
			vehicleList.Adapter = new ArrayAdapter(this.Activity, global::Android.Resource.Layout.SimpleListItemSingleChoice, GetData.vehicleTypes());
			vehicleList.ChoiceMode = ChoiceMode.Single;

			vehicleList.ItemClick += listview_ItemClick;

			// Shows any pending typed address at once. OnResume later reapplies it and clears the
			// field.
			tbNewAddress.Text = newFromA;
			tbNewToAddress.Text = newToA;

			// Only the exact value "spanish" replaces the labels. Any other value keeps the text
			// from the layout.
			if (LoginActivity.language =="spanish"){
				tbNewAddress.Hint = "Ingresa una Dirección Nueva";
				tbPreviousAddress.Hint = "Elige una Dirección Previa";
				tbNewToAddress.Hint = "Nueva Dirección de Destino(opcional)";
				tbPreviousToAddress.Hint = "Previa Dirección de Destino(opcional)";
				tbAdditional.Hint = "Solicictud Adicional(opcional)";
				tvVehicle.Text = "Elige un tipo de vehìculo";
				nextButton.Text = "Siguiente";

			}

			//Onclick method for the new from address button
			tbNewAddress.Click += delegate(object d, EventArgs e) {
					// Both flags are set on each tap, so a flag left over from an earlier tap
					// can't point at the wrong end.
					AddressActivity.sendFromAddress = true;
					AddressActivity.sendToAddress = false;
					StartActivity(addressIntent);
			};

			//onclick method for the new to address button
			tbNewToAddress.Click += delegate(object d, EventArgs e) {
				AddressActivity.sendFromAddress =false;
				AddressActivity.sendToAddress= true;
				StartActivity(addressIntent);

			};

			//onclick method for the previous from address button
			tbPreviousAddress.Click += delegate(object d, EventArgs e) {
					PreviousAddress.sendFromAddress = true;
					PreviousAddress.sendToAddress = false;

					StartActivity(previousIntent);

			};

			//onclick method for the previous to address button
			tbPreviousToAddress.Click += delegate(object d, EventArgs e) {
				PreviousAddress.sendFromAddress = false;
				PreviousAddress.sendToAddress = true;

				StartActivity(previousIntent);

			};


			//onclick method for the next button
			nextButton.Click += delegate(object d, EventArgs e) {
							
				// A pickup address is required, from either button. The destination and the extra
				// request may stay empty.
				if (tbNewAddress.Text == string.Empty && tbPreviousAddress.Text == string.Empty) {

					AlertDialog.Builder errorBuilder = new AlertDialog.Builder (this.Activity);
					if (LoginActivity.language == "spanish") {
						errorBuilder.SetMessage ("Por favor ingresa una dirección nueve oh elige una dirección previa.");
					} else {
						errorBuilder.SetMessage ("Please enter a new address or choose a previous address.");
					}


					errorBuilder.SetNeutralButton ("OK", delegate(object sender, DialogClickEventArgs dm) {
					});

					errorBuilder.Create ().Show ();

				} else {


					// For the pickup, a typed address wins over a previous one. For the
					// destination it is the other way round: with previous "B" and new "A", the
					// destination is "B".
					if (tbNewAddress.Text == string.Empty) {
						FullCreateActivity.fullFromAddress = tbPreviousAddress.Text;
					} else {
						FullCreateActivity.fullFromAddress = tbNewAddress.Text;
					}

					if (tbPreviousToAddress.Text == string.Empty) {
						FullCreateActivity.fullToAddress = tbNewToAddress.Text;
					} else {
						FullCreateActivity.fullToAddress = tbPreviousToAddress.Text;
					}

					FullCreateActivity.fullRequests = tbAdditional.Text;

					FullCreateActivity.vehicleType = vehicleType;



					// An exception while starting the next screen is caught and ignored, so the
					// user stays on this screen with no message.
					try
					{
						Intent searchIntent = new Intent(global::Android.App.Application.Context, typeof(FullResActivity));

						StartActivity (searchIntent);
					}
					catch(Exception)
					{

					}



				}

			};


			return view;

		}

		void listview_ItemClick (object sender, global::Android.Widget.AdapterView.ItemClickEventArgs e)
		{

			// The item is an entry from GetData.vehicleTypes(), and its string form becomes the
			// stored vehicle type.
			var item = vehicleList.GetItemAtPosition (e.Position);

			vehicleType = item.ToString ();

		}
			
		/// <summary>
		/// Called whenever the fragment resumes.  Checks to insure the address string is not null or empty, and if not, sets the text 
		/// of the corresponding Button widget
		/// </summary>
		public override void OnResume()
		{
			base.OnResume ();

			// Previous addresses are checked after typed ones. If newFromA and pFromA are both
			// set, the previous address ends up shown and the typed one is cleared.
			if(!string.IsNullOrEmpty(newFromA))
			{
				tbNewAddress.Text = newFromA;
				tbPreviousAddress.Text = null;
				newFromA = null;
			}

			if (!string.IsNullOrEmpty (newToA)) {
				tbNewToAddress.Text = newToA;
				tbPreviousToAddress.Text = null;
				newToA = null;
			}

			if(!string.IsNullOrEmpty(pFromA))
			{
				tbPreviousAddress.Text = pFromA;
				tbNewAddress.Text = null;
				pFromA = null;
			}

			if (!string.IsNullOrEmpty (pToA)) {
				tbPreviousToAddress.Text = pToA;
				tbNewToAddress.Text = null;
				pToA = null;
			}

						
		}

	}
}
