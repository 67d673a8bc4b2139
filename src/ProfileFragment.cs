/*
 * Shows the logged-in user's profile, read from the local SQLite file telletia.db3, with every
 * field locked until the edit button is pressed. The edit button's label also serves as the mode.
 * In view mode a click unlocks the fields and shows cancel. In save mode it sends the values to a
 * web endpoint on a background thread, and if the reply contains "Update Successful" it writes
 * them to the local Profile row and locks the fields again. Cancel locks the fields and reloads
 * them from the database. defaultLanguage is set from the database or the radio buttons, and after
 * a successful save it replaces the shared LoginActivity.language.
 */
using System;
using System.IO;
using Mono.Data.Sqlite;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace TelleTia.Android
{
	public class ProfileFragment : Fragment
	{
		private MainActivity mainActivity;
		private Button editButton;
		private Button cancelButton;
		private Button passwordButton;
		private Button ccButton;
		private Button logoutButton;

		private EditText tbUserName;
		private EditText tbPhoneNumber;
		private EditText tbEmailAddress;
		private TextView lblResults;
		private TextView personalInfo;
		private TextView tvUsername;
		private TextView tvPhonenum;
		private TextView tvEmail;
		private TextView tvLang;
		private RadioGroup languageGroup;
		private RadioButton englishButton;
		private RadioButton spanishButton;

		/// <summary>
		/// Set to "spanish" or "english" by the radio buttons, or to the raw language column by
		/// getProfileData; it is sent as the L parameter and saved locally.
		/// </summary>
		public string defaultLanguage;
		public ProfileFragment()
		{
		}

		public override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);
		}

		public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			base.OnCreateView (inflater, container, savedInstanceState);

			var view = inflater.Inflate (Resource.Layout.profile, container, false);
			editButton = view.FindViewById<Button>(Resource.Id.btnEdit);
			passwordButton = view.FindViewById<Button> (Resource.Id.btnChange);
			ccButton = view.FindViewById<Button> (Resource.Id.btnUpdateCard);
			tbUserName = view.FindViewById<EditText> (Resource.Id.tbNameEdit);
			tbPhoneNumber = view.FindViewById<EditText> (Resource.Id.tbPhoneEdit);
			tbEmailAddress = view.FindViewById<EditText> (Resource.Id.tbEmailEdit);
			cancelButton = view.FindViewById<Button>(Resource.Id.btnCancel);
			logoutButton = view.FindViewById<Button>(Resource.Id.btnLogout);
			lblResults = view.FindViewById<TextView>(Resource.Id.lblResults);
			personalInfo = view.FindViewById<TextView>(Resource.Id.tvPersonalInfo);
			tvUsername = view.FindViewById<TextView>(Resource.Id.tvUsername);
			tvPhonenum = view.FindViewById<TextView>(Resource.Id.tvPhonenum);
			tvEmail = view.FindViewById<TextView>(Resource.Id.tvEmail);
			tvLang = view.FindViewById<TextView>(Resource.Id.tvLang);
			languageGroup = view.FindViewById<RadioGroup>(Resource.Id.radioGroup1);
			englishButton = view.FindViewById<RadioButton>(Resource.Id.radio0);
			spanishButton = view.FindViewById<RadioButton>(Resource.Id.radio1);

			// Filled before the fields are locked, so the user sees the stored values; this call
			// also checks the Spanish radio button when the stored language is spanish.
			getProfileData ();
			tbUserName.Enabled = false;
			tbPhoneNumber.Enabled = false;
			tbEmailAddress.Enabled = false;
			languageGroup.Enabled = false;
			englishButton.Enabled = false;
			spanishButton.Enabled = false;

			// Only labels are translated. The Spanish edit label set here is one of the two texts
			// the edit handler matches to recognise view mode.
			if (LoginActivity.language == "spanish")
			{
				personalInfo.Text = "Información personal";
				tvUsername.Text = "Nombre de Usuario";
				tvPhonenum.Text = "Número de Teléfono";
				tvEmail.Text = "Correo Electrónico";
				passwordButton.Text = "Cambiar la Contraseña";
				ccButton.Text = "Actualiza tu Tarjeta";
				logoutButton.Text = "Finalizar la Sesión";
				cancelButton.Text = "Cancelar";
				editButton.Text = "Editar Perfil";
				tvLang.Text = "Lenguaje por Defecto";
			}
				
			ccButton.Click += delegate {
				var myIntent = new Intent (global::Android.App.Application.Context, typeof(NewCardActivity));
				// The flag is static and is set before StartActivity, so the card screen can see
				// it once it starts.
				NewCardActivity.updatingCard = true;
				StartActivity(myIntent);
			};

			cancelButton.Click += delegate {
				if (LoginActivity.language == "spanish")
				{
					editButton.Text = "Editar Perfil";
				}else{
					editButton.Text = "Edit Profile";
				}
				tbUserName.Enabled = false;
				tbPhoneNumber.Enabled = false;
				tbEmailAddress.Enabled = false;
				languageGroup.Enabled = false;
				englishButton.Enabled = false;
				spanishButton.Enabled = false;
				// Reloading from the database throws away any unsaved edits in the text boxes.
				getProfileData();
				cancelButton.Visibility = ViewStates.Invisible;
			};

			editButton.Click += delegate {
				// The mode is chosen by comparing the label text. "Edit Profile" or "Editar
				// Perfil" means view mode. Any other label, such as either Save label, means save
				// mode. Which language matches depends on the language in force when the label was
				// set.
				if (editButton.Text == "Edit Profile")
				{
					editButton.Text = "Save Profile";
					tbUserName.Enabled = true;
					tbPhoneNumber.Enabled = true;
					tbEmailAddress.Enabled = true;
					languageGroup.Enabled = true;
					englishButton.Enabled = true;
					spanishButton.Enabled = true;
					cancelButton.Visibility = ViewStates.Visible;
				}else if (editButton.Text == "Editar Perfil")
				{
					editButton.Text = "Guardar Perfil";
					tbUserName.Enabled = true;
					tbPhoneNumber.Enabled = true;
					tbEmailAddress.Enabled = true;
					languageGroup.Enabled = true;
					englishButton.Enabled = true;
					spanishButton.Enabled = true;
					cancelButton.Visibility = ViewStates.Visible;
				}else{
					// These locals are captured by the thread lambda below and assigned only
					// inside it.
					System.Net.WebRequest myReq;
					System.Net.WebResponse myResp;
					System.IO.Stream resStream;
					System.IO.StreamReader mytextReader;
					string username = tbUserName.Text;
					string phone = tbPhoneNumber.Text;
					string email = tbEmailAddress.Text;
					var sb = new System.Text.StringBuilder ();
					string url = "https://connect.example/update.aspx?";
					sb.Append (url);
					// Each value is URL-encoded so spaces, & or @ cannot split the query; for
					// example "a b" becomes "a+b" and "@" becomes "%40".
					sb.Append ("u=" + System.Net.WebUtility.UrlEncode (username));
					sb.Append ("&n=" + System.Net.WebUtility.UrlEncode (phone));
					sb.Append ("&E=" + System.Net.WebUtility.UrlEncode (email));
					sb.Append ("&L=" + System.Net.WebUtility.UrlEncode (defaultLanguage));
					// The request runs off the UI thread and its reply is handled back on it. A request
					// that fails (no network, an error status) reads as an error.
					var activity = this.Activity;
					new System.Threading.Thread (() => {
						String responsetext;
						try {
							myReq = System.Net.WebRequest.Create(sb.ToString ());
							myResp = myReq.GetResponse ();
							resStream = myResp.GetResponseStream ();
							mytextReader = new System.IO.StreamReader (resStream);
							responsetext = mytextReader.ReadToEnd ();
							mytextReader.Close();
							myResp.Close ();
						} catch (Exception) {
							responsetext = string.Empty;
						}
						activity.RunOnUiThread (() => {
							// Markers are tested in a fixed order (phone clash, then email clash,
							// then success), so a reply containing both clash texts shows only the
							// phone message.
							if (responsetext.Contains ("Phone already exists")) {
								var builder = new global::Android.App.AlertDialog.Builder (activity);
								if (LoginActivity.language == "spanish") {
									builder.SetMessage ("El número de teléfono que tu ingresaste ya existe.");
								} else {
									builder.SetMessage ("The Phone Number you entered already exists.");
								}
								builder.SetNeutralButton ("OK", delegate (object sender, DialogClickEventArgs e) {
								});
								builder.Create ().Show ();
							} else if (responsetext.Contains ("Email already exists")) {
								var builder = new global::Android.App.AlertDialog.Builder (activity);
								if (LoginActivity.language == "spanish") {
									builder.SetMessage ("El correo electrónico que tu ingresaste ya existe.");
								} else {
									builder.SetMessage ("The Email Address you entered already exists.");
								}
								builder.SetNeutralButton ("OK", delegate (object sender, DialogClickEventArgs e) {
								});
								builder.Create ().Show ();
							} else if (responsetext.Contains ("Update Successful")) {
								// The local row is changed only after the server confirms.
								// saveProfileData reads the text boxes again rather than the
								// values captured when the request was sent.
								saveProfileData ();
								if (LoginActivity.language == "spanish")
								{
									editButton.Text = "Editar Perfil";
								}else{
									editButton.Text = "Edit Profile";
								}
								tbUserName.Enabled = false;
								tbPhoneNumber.Enabled = false;
								tbEmailAddress.Enabled = false;
								languageGroup.Enabled = false;
								englishButton.Enabled = false;
								spanishButton.Enabled = false;
								cancelButton.Visibility = ViewStates.Invisible;
								// The shared language changes only now, so the result label below
								// is shown in the newly chosen language, and other screens that
								// read LoginActivity.language pick it up.
								LoginActivity.language = defaultLanguage;
								if (LoginActivity.language == "spanish")
								{
									lblResults.Text = "Perfil Guardo Exitosamente";
								}else{
									lblResults.Text = "Profile Saved Successfully";
								}
							} else {
								var builder = new global::Android.App.AlertDialog.Builder (activity);
								if (LoginActivity.language == "spanish") {
									builder.SetMessage ("Hubo un error actualizando tu cuenta. Por favor inténtalo de nuevo más tarde.");
								} else {
									builder.SetMessage ("There was an error updating your account. please try again later.");
								}
								builder.SetNeutralButton ("OK", delegate (object sender, DialogClickEventArgs e) {
								});
								builder.Create ().Show ();
							}
						});
					}).Start ();
				}
			};

			passwordButton.Click += delegate {
				// Any exception from starting the activity is swallowed, and the click then has no
				// visible effect.
				try {
					var myIntent = new Intent (global::Android.App.Application.Context, typeof(ChangePasswordActivity));
					StartActivity (myIntent);
				} catch (Exception) {
				}
			};

			logoutButton.Click += delegate {
				// autoLoginOff receives the user name before the next line clears it, so the two
				// lines must stay in this order. Finish closes the hosting activity.
				GetData.autoLoginOff(LoginActivity.loggedinUser);
				LoginActivity.loggedinUser = string.Empty;
				Activity.Finish();
			};

			englishButton.Click += new EventHandler(RadioButtonClick);
			spanishButton.Click += new EventHandler(RadioButtonClick);

			return view;
		}

		/// <summary>
		/// Looks up the Profile row for LoginActivity.loggedinUser with a bound parameter and
		/// copies the phone, email and language into the form. Any exception stops the filling
		/// where it happened and only closes the connection, leaving the remaining fields
		/// unchanged.
		/// </summary>
		private void getProfileData()
		{
			string dbPath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), "telletia.db3");
			SqliteConnection connection = new SqliteConnection("Data Source=" + dbPath);
			connection.Open ();

			using (var command = connection.CreateCommand ()) 
			{
				command.CommandText = "SELECT * FROM Profile where username = @username";
				command.Parameters.AddWithValue ("@username", LoginActivity.loggedinUser);
				try 
				{
					SqliteDataReader reader = command.ExecuteReader ();

					tbPhoneNumber.Text = reader["phonenumber"].ToString();
					// The name box shows the logged-in user name itself, not a column from the
					// row.
					tbUserName.Text = LoginActivity.loggedinUser.ToString();
					tbEmailAddress.Text = reader["email"].ToString();
					defaultLanguage = reader["language"].ToString();
					// Only "spanish" checks a button; for any other value the radio state is left
					// as it was.
					if(defaultLanguage == "spanish")
					{
						spanishButton.Checked = true;
					}

					connection.Close ();
				} 
				catch (Exception) 
				{
					connection.Close ();
				}
			}
		}

		/// <summary>
		/// Updates the phone, email and language of the row keyed by LoginActivity.loggedinUser.
		/// The user name is only the WHERE key, so an edited name is not stored locally. A failed
		/// update is swallowed after the connection is closed.
		/// </summary>
		private void saveProfileData()
		{
			string dbPath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), "telletia.db3");
			SqliteConnection connection = new SqliteConnection("Data Source=" + dbPath);
			connection.Open ();

			using (var command = connection.CreateCommand ()) 
			{
				command.CommandText = "UPDATE Profile set phonenumber = @phone, email = @email, language = @lang where username = @username";
				command.Parameters.AddWithValue ("@phone", tbPhoneNumber.Text);
				command.Parameters.AddWithValue ("@email", tbEmailAddress.Text);
				command.Parameters.AddWithValue ("@username", LoginActivity.loggedinUser);
				command.Parameters.AddWithValue ("@lang", defaultLanguage);

				try 
				{
					command.ExecuteNonQuery();
					connection.Close ();
				} 
				catch (Exception) 
				{
					connection.Close ();
				}
			}
		}

		/// <summary>
		/// Shared by both radio buttons. A label of exactly "Spanish" selects "spanish", and any
		/// other label selects "english".
		/// </summary>
		private void RadioButtonClick(object sender, EventArgs e)
		{
			RadioButton button = (RadioButton)sender;
			if (button.Text == "Spanish")
			{
				defaultLanguage = "spanish";	
			}else{
				defaultLanguage = "english";	
			}
		}


	}
}
