/*
 * Shows the live status of one taxi order by polling a server every ten seconds and turning each
 * reply into status text, button visibility and, once a cab is out, a map camera and marker.
 * OnCreateView builds the view, wires the buttons and, unless fromOrder is set, takes sRid from
 * the most recent order. OnResume starts a timer only when sRid is non-empty, and OnPause disposes
 * it. Each tick runs loadData on a pool thread, which fetches the reply and posts parsing and view
 * updates to the UI thread. Each poll also rewrites the static cancelMessage, which the cancel
 * dialog shows when tapped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Common;
using Android.Graphics;
using Android.OS;
using Android.Preferences;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using System.Threading;
using System.IO;
using System.Net;

namespace TelleTia.Android
{
    /// <summary>
    /// Most of its state is static, so it is held by the type rather than by one fragment instance,
    /// and the public statics can be set by other code before the fragment is shown.
    /// </summary>
    public class StatusFragment : Fragment
    {
        GoogleMap statusMap;
        MapFragment statusMapFragment;
        /// <summary>
        /// Order id sent as "r" when cancelling and as "id" when polling; polling only starts when
        /// it is neither null nor empty.
        /// </summary>
        public static string sRid;
        public static string sPhone;
        /// <summary>
        /// When true, OnCreateView leaves sRid as it already is instead of loading the most recent
        /// order.
        /// </summary>
        public static bool fromOrder;
        /// <summary>
        /// Text for the cancel confirmation, set only by the I, A, H and J poll branches; until one
        /// of them runs, it is still null when the dialog is built.
        /// </summary>
        static string cancelMessage;
        /// <summary>
        /// Assigned in OnCreateView and later changed by loadData, but only inside the block it
        /// posts to the UI thread.
        /// </summary>
        Button btnReturn, btnCancel, btnDriver, btnReview;
        EditText textInput;
        LatLng startLocation = new LatLng(38.5342, -77.0211);
        /// <summary>
        /// Read only in the O branch, where it decides whether the review button is shown; nothing
        /// in this class sets it.
        /// </summary>
        public static bool isReviewed;
        static string vid;
        /// <summary>
        /// One static timer reference: OnResume replaces it with a new timer and OnPause disposes
        /// it. If no timer exists yet, Dispose throws and OnPause's empty catch absorbs it.
        /// </summary>
        static Timer timer;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        /// <summary>
        /// Any exception while building the view is swallowed and null is returned, so the fragment
        /// then shows no view of its own.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container,
             Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            try
            {
                View v = inflater.Inflate(Resource.Layout.StatusFragment, container, false);
                // Runs before the view is returned, so the map fragment under Resource.Id.map is
                // found or queued for adding as the layout is created.
                InitMapFragment();
                btnReturn = v.FindViewById<Button>(Resource.Id.backButton2);
                btnCancel = v.FindViewById<Button>(Resource.Id.cancelButton);
                btnDriver = v.FindViewById<Button>(Resource.Id.driverButton);
                btnReview = v.FindViewById<Button>(Resource.Id.reviewButton);
                textInput = v.FindViewById<EditText>(Resource.Id.EditText1);

                // Only the exact string "spanish" switches languages; any other value, including
                // null, keeps the layout's own labels.
                if (LoginActivity.language == "spanish")
                {
                    btnReturn.Text = "Retorno";
                    btnCancel.Text = "Cancelar Orden";
                    btnReview.Text = "Criticar Viaje";
                    btnDriver.Text = "Ver Chofer";
                }

                // The driver button is made visible only by the J and L poll branches, and those
                // also set FaceCard.fcVid to the cab number.
                btnDriver.Click += (d, e) =>
                    {

                        Intent activity = new Intent(Application.Context, typeof(FaceCard));
                        StartActivity(activity);
                    };

                btnReview.Click += (d, e) => 
                {
                    // The order id reaches ReviewActivity through its static field, because the
                    // intent carries no extras.
                    ReviewActivity.rid = sRid;
                    Intent activity = new Intent(Application.Context, typeof(ReviewActivity));
                    StartActivity(activity);
                };
                btnCancel.Click += (d, e) =>
                    {
                        AlertDialog.Builder builder;
                        builder = new AlertDialog.Builder(this.Activity);
                        builder.SetMessage(cancelMessage);
                        // The cancel request runs on a worker thread started from the dialog
                        // handler. The reply body is read but not checked. The text only says
                        // cancelling, and the next status poll shows the result. A request that
                        // fails leaves the text as it is until that poll.
                        builder.SetPositiveButton("Yes", new EventHandler<DialogClickEventArgs>((sender, ev) =>
                            {
                                // Activity is read on the UI thread while the fragment is
                                // attached, so the worker thread has an activity to post its
                                // result through.
                                var activity = Activity;
                                new Thread(() =>
                                {
                                    WebRequest req;
                                    WebResponse rsp;
                                    StreamReader rdr;
                                    StringBuilder sb = new StringBuilder();
                                    Stream strm;
                                    string uri = "https://dispatch.example/cancel.aspx?";
                                    sb.Append(uri);
                                    // The base address already ends in '?', so the query becomes
                                    // "?&r=" followed by sRid exactly as it is stored.
                                    sb.Append("&r=" + sRid);

                                    try
                                    {
                                        req = WebRequest.Create(sb.ToString());
                                        rsp = req.GetResponse();

                                        strm = rsp.GetResponseStream();
                                        rdr = new StreamReader(strm);
                                        rdr.ReadToEnd();
                                        rdr.Close();
                                        rsp.Close();
                                    }
                                    catch (Exception)
                                    {
                                        return;
                                    }
                                    activity.RunOnUiThread(() =>
                                    {
                                        if (LoginActivity.language == "spanish")
                                        {
                                            textInput.Text = "Cancelando orden...";
                                        }
                                        else
                                        {
                                            textInput.Text = "Cancelling order...";
                                        }
                                    });
                                }).Start();
                            }));
                        // "No" has an empty handler, so the dialog simply closes and nothing is
                        // sent.
                        builder.SetNegativeButton("No", new EventHandler<DialogClickEventArgs>((sender, ev) =>
                            {
                            }));
                        builder.Create().Show();
                    };


                // getRecentOrder is called twice, once to test for null and once to read the value
                // stored in sRid.
                if (!fromOrder)
                {


                    if (GetData.getRecentOrder() != null)
                    {
                        sRid = GetData.getRecentOrder();
                    }
                    else
                    {
                        if (LoginActivity.language == "spanish")
                        {
                            textInput.Text = "Ordenes no han sido encontradas parra hoy día. Favor de ingresar orden nueva.";
                        }
                        else
                        {
                            textInput.Text = "No orders found for today. Please enter a new order.";
                        }
                        // With no order, sRid stays as it was, so OnResume starts no timer unless
                        // sRid was already set, and shows its own "no order" text.
                        btnCancel.Visibility = ViewStates.Invisible;
                    }
                }

                
                return v;
            }
            catch (Exception e)
            {
                // The exception is dropped and no view is created.
                return null;
            }
        }


        /// <summary>
        /// Matches TimerCallback; state is always null because OnResume passes null, and the call
        /// runs on a thread-pool thread.
        /// </summary>
        private void callBack(object state)
        {


            loadData();


        }

        /// <summary>
        /// Performs one poll: a blocking request for the order details, then one posted UI update
        /// that parses the reply and applies the branch for its status code.
        /// </summary>
        private void loadData()
        {


            // The web request runs here, on the timer's pool thread. The rest is posted to the UI
            // thread because the views may only be touched from there.
            var activity = Activity;
            String page;
            try
            {
                WebRequest req;
                WebResponse rsp;
                StreamReader rdr;
                StringBuilder sb = new StringBuilder();
                Stream strm;
                string uri = "https://dispatch.example/orderdetails.aspx?";
                sb.Append(uri);

                // Unlike the cancel request there is no '&', so the query here is "?id=" followed
                // by sRid.
                sb.Append("id=" + sRid);


                req = WebRequest.Create(sb.ToString());
                rsp = req.GetResponse();

                strm = rsp.GetResponseStream();
                rdr = new StreamReader(strm);
                page = rdr.ReadToEnd();
                rdr.Close();
                rsp.Close();
            }
            catch (Exception e)
            {
                // An empty reply has none of the codes, so the parse below fails into its catch.
                page = string.Empty;
            }
            activity.RunOnUiThread(() =>
            {


                // Any failure here shows the "reconnecting" text, including a missing field code
                // or unparsable coordinates, and a request that failed. The next timer tick then
                // tries again.
                try
                {


                    // The reply is read as fields keyed by codes in the order PA:, PT:, ST:, CN:,
                    // CL:, ED:, and each value is the text between its code and the next. Example:
                    // "PA:xPT:yST:JCN:12CL:1.5, 2.5ED:" gives status "J", cabNumber "12" and
                    // cabLocation "1.5, 2.5".
                    String pickupAddress = getData(page, "PA:", "PT:");
                    String pickupTime = getData(page, "PT:", "ST:");
                    String status = getData(page, "ST:", "CN:");
                    String cabNumber = getData(page, "CN:", "CL:");
                    String cabLocation = getData(page, "CL:", "ED:");
                    double cLat = 0;
                    double cLong = 0;



                    // Status is a one-letter code compared exactly. Each known code sets the text
                    // and buttons. Any other code hides all three buttons and leaves the text from
                    // the previous tick.
                    if (status == "I")
                    {
                        if (LoginActivity.language == "spanish")
                        {
                            textInput.Text = "Ningún taxi ha sido asignado a tu orden todavía";
                            cancelMessage = "Si deseas cancelar tu orden, presiona sí. No se te cargara una cuota de cancelación en este momento.";
                        }
                        else
                        {
                            textInput.Text = "No cab has been assigned to your order yet.";
                            cancelMessage = "If you wish to cancel your order tap yes. You will not be charged a cancellation fee at this time.";
                        }
                        btnCancel.Visibility = ViewStates.Visible;
                        btnReview.Visibility = ViewStates.Invisible;
                    }
                    else if (status == "A")
                    {
                        if (LoginActivity.language == "spanish")
                        {

                            textInput.Text = "Actualmente ubicando al taxi más cerca a tu locación.";
                            cancelMessage = "Si deseas cancelar tu orden, presiona sí. No se te cargara una cuota de cancelación en este momento.";
                        }
                        else
                        {
                            textInput.Text = "Currently searching for the closest available cab to your location.";
                            cancelMessage = "If you wish to cancel your order tap yes. You will not be charged a cancellation fee at this time.";
                        }
                        btnCancel.Visibility = ViewStates.Visible;
                        btnReview.Visibility = ViewStates.Invisible;
                    }
                    else if (status == "Q")
                    {
                        if (LoginActivity.language == "spanish")
                        {
                            textInput.Text = "Esta orden ha sido cancelada.";
                        }
                        else
                        {
                            textInput.Text = "This order has been cancelled.";
                        }

                        // A cancelled order hides every button, but the timer keeps polling until
                        // OnPause.
                        btnCancel.Visibility = ViewStates.Invisible;
                        btnReview.Visibility = ViewStates.Invisible;
                        btnDriver.Visibility = ViewStates.Invisible;
                    }
                    else if (status == "H")
                    {
                        if (LoginActivity.language == "spanish")
                        {
                            textInput.Text = "El taxi más cercano a tu locación ha sido ubicado y será despachado corta mente.";
                            cancelMessage = "Un taxi ha sido ubicado para tu orden. Si deseas cancelar ahora presiona sí. La tarjeta enlazada con tu será cargada una cuota de cancelación de $5.";
                        }
                        else
                        {
                            textInput.Text = "The closest cab to your location has been located and will be dispatched shortly.";
                            cancelMessage = "A cab has been found for your order. If you wish to cancel now tap yes. The card linked to your account will be charged a $5 cancellation fee.";
                        }

                        btnCancel.Visibility = ViewStates.Visible;
                        btnReview.Visibility = ViewStates.Invisible;
                    }
                    else if (status == "J")
                    {
                        if (LoginActivity.language == "spanish")
                        {
                            textInput.Text = "¡Tú taxi ha sido despachado! Está en camino a tu locación. El número de tu taxi es: " + cabNumber;
                            cancelMessage = "Un taxi ha sido ubicado para tu orden. Si deseas cancelar ahora presiona sí. La tarjeta enlazada con tu será cargada una cuota de cancelación de $5.";
                        }
                        else
                        {
                            textInput.Text = "Your cab has been dispatched! It is on its way to your location. Your cab's number is: " + cabNumber;
                            cancelMessage = "A cab has been dispatched to your location. If you wish to cancel tap yes. The card linked to your account will be charged a $5 cancellation fee.";
                        }

                        btnCancel.Visibility = ViewStates.Visible;
                        btnReview.Visibility = ViewStates.Invisible;
                        // cabLocation is expected as "lat, long". fromComma keeps the ", " and
                        // everything after it, so the difference in lengths gives the latitude's
                        // length.
                        // Example: "38.5, -77.0" has length 11 and ", -77.0" has length 7, so
                        // latitude is the first 4 characters, "38.5". With no ", " in cabLocation,
                        // IndexOf returns -1 and Substring throws.
                        String fromComma = cabLocation.Substring(cabLocation.IndexOf(", "));

                        cLat = Convert.ToDouble(cabLocation.Substring(0, cabLocation.Length - fromComma.Length));
                        // Everything after ", " becomes the longitude: for "1.5, 2.5" IndexOf
                        // gives 3, and 3 + 2 = 5 selects "2.5".
                        cLong = Convert.ToDouble(cabLocation.Substring(cabLocation.IndexOf(", ") + 2));

                        btnDriver.Visibility = ViewStates.Visible;
                        // Each J or L tick overwrites the cab number that the driver screen is
                        // handed through this static field.
                        FaceCard.fcVid = cabNumber;
                        LatLng locationCenter = new LatLng(cLat, cLong);
                        CameraPosition.Builder builder = CameraPosition.InvokeBuilder();
                        builder.Target(locationCenter);
                        builder.Zoom(12);
                        // The L branch builds the same camera except for a bearing of 0.
                        builder.Bearing(155);
                        builder.Tilt(10);
                        CameraPosition cameraPosition = builder.Build();
                        CameraUpdate cameraUpdate = CameraUpdateFactory.NewCameraPosition(cameraPosition);
                        // The map is looked up again on every tick instead of reusing statusMap.
                        // mapFragment.Map can be null, for example before the map is ready, and then
                        // the camera and marker are skipped for this tick.
                        MapFragment mapFragment = (MapFragment)FragmentManager.FindFragmentById(Resource.Id.map);
                        GoogleMap map = mapFragment.Map;
                        MarkerOptions marker = new MarkerOptions();
                        marker.SetPosition(locationCenter);
                        marker.SetTitle("Cab Number: "+cabNumber);
                        // The text and buttons above are already updated even when the map is null
                        // and only the camera and marker are skipped.
                        if (map != null)
                        {
                            map.MoveCamera(cameraUpdate);
                            map.AddMarker(marker);
                        }
                    }
                    else if (status == "L")
                    {
                        if (LoginActivity.language == "spanish")
                        {
                            textInput.Text = "Disfruta tu paseo, y ten un viaje seguro!";
                        }
                        else
                        {
                            textInput.Text = "Enjoy the Ride, and have a safe trip!";
                        }

                        btnCancel.Visibility = ViewStates.Invisible;
                        btnReview.Visibility = ViewStates.Invisible;
                        // Same "lat, long" split as in the J branch, with the same exception path
                        // when ", " is missing.
                        String fromComma = cabLocation.Substring(cabLocation.IndexOf(", "));

                        cLat = Convert.ToDouble(cabLocation.Substring(0, cabLocation.Length - fromComma.Length));
                        cLong = Convert.ToDouble(cabLocation.Substring(cabLocation.IndexOf(", ") + 2));


                        btnReview.Visibility = ViewStates.Invisible;
                        btnDriver.Visibility = ViewStates.Visible;
                        FaceCard.fcVid = cabNumber;
                        LatLng locationCenter = new LatLng(cLat, cLong);
                        CameraPosition.Builder builder = CameraPosition.InvokeBuilder();
                        builder.Target(locationCenter);
                        builder.Zoom(12);
                        builder.Bearing(0);
                        builder.Tilt(10);
                        CameraPosition cameraPosition = builder.Build();
                        CameraUpdate cameraUpdate = CameraUpdateFactory.NewCameraPosition(cameraPosition);
                        MapFragment mapFragment = (MapFragment)FragmentManager.FindFragmentById(Resource.Id.map);
                        GoogleMap map = mapFragment.Map;
                        MarkerOptions marker = new MarkerOptions();
                        marker.SetPosition(locationCenter);
                        marker.SetTitle("Cab Number: "+cabNumber);
                        if (map != null)
                        {
                            map.MoveCamera(cameraUpdate);
                            map.AddMarker(marker);
                        }
                    }
                    else if (status == "O")
                    {
                        if (LoginActivity.language == "spanish")
                        {
                            textInput.Text = "¡Tu orden ha sido completada, gracias por elegir renviZo!";
                        }
                        else
                        {
                            textInput.Text = "Your order has been completed, thank you for choosing renviZo!";
                        }
                        // The review button appears only while isReviewed is false, and vid then
                        // keeps this order's cab number.
                        if (isReviewed == false)
                        {
                            btnReview.Visibility = ViewStates.Visible;
                            vid = cabNumber;
                        }
                        else
                        {
                            btnReview.Visibility = ViewStates.Invisible;
                        }

                        btnCancel.Visibility = ViewStates.Invisible;
                        btnDriver.Visibility = ViewStates.Invisible;
                    }
                    else if (status == "F")
                    {
                        if (LoginActivity.language == "spanish")
                        {
                            textInput.Text = "Tu taxi llego a tu locacion pero fue incapaz de localizarte. Por favor llama ###-###-#### para mas asistencia.";
                        }
                        else
                        {
                            textInput.Text = "Your cab arrived at your location but was unable to locate you. please call ###-###-#### for more assitance.";
                        }
                        // Like Q, this hides every button and lets polling continue.
                        btnCancel.Visibility = ViewStates.Invisible;
                        btnReview.Visibility = ViewStates.Invisible;
                        btnDriver.Visibility = ViewStates.Invisible;
                    }
                    else
                    {

                        // An unrecognised code, including an empty status field, reaches here and
                        // leaves textInput unchanged.
                        btnReview.Visibility = ViewStates.Invisible;
                        btnCancel.Visibility = ViewStates.Invisible;
                        btnDriver.Visibility = ViewStates.Invisible;
                    }
                }
                catch (Exception e)
                {
                    if (LoginActivity.language == "spanish")
                    {
                        textInput.Text = "No hay respuesta del servidor. reconectando...";
                    }
                    else
                    {
                        textInput.Text = "No response from server. reconnecting.... ";
                    }
                }
            });
        }

        /// <summary>
        /// Returns the text between the first startCode and the first endCode, assuming a
        /// three-character start code. The length is the distance between the two codes minus 3.
        /// Example: in "ST:JCN:12", ST: is at 0 and CN: at 4, so startresp has 9 characters and
        /// endresp 5, and 9 - 3 - 5 = 1 selects "J". A missing code makes IndexOf return -1 and
        /// Substring throw, and an end code before the start code gives a negative length that also
        /// throws.
        /// </summary>
        private string getData(string response, string startCode, string endCode)
        {
            String defString = string.Empty;
            String startresp = string.Empty;
            String endresp = string.Empty;

            startresp = response.Substring(response.IndexOf(startCode));
            endresp = response.Substring(response.IndexOf(endCode));

            defString = response.Substring(response.IndexOf(startCode) + 3, startresp.Length - 3 - endresp.Length);

            return defString;
        }


        /// <summary>
        /// Disposing stops further ticks while the fragment is not in the foreground, and the next
        /// OnResume creates a new timer.
        /// </summary>
        public override void OnPause()
        {

            base.OnPause();
            try
            {
                timer.Dispose();
            }
            catch (Exception e)
            {

            }
        }



        public override void OnResume()
        {

            base.OnResume();
            // Schedule the task manually to Resume Timer.
            if (sRid != string.Empty && sRid != null)
            {
                // Due time 0 makes the first poll start at once, then every 10000 ms.
                // System.Threading.Timer does not wait for a callback to finish, so a request
                // slower than ten seconds can run alongside the next tick.
                timer = new System.Threading.Timer(callBack, null, 0, 10000);

            }
            else
            {
                if (LoginActivity.language == "spanish")
                {
                    textInput.Text = "Ordenes no han sido enctonradas parra hoy dia. Favor de ingresar orden nueva.";
                }
                else
                {
                    textInput.Text = "No current order found. please create a new order.";
                }
                // Cancel is hidden because there is no order id for the cancel request to send.
                btnCancel.Visibility = ViewStates.Invisible;
            }

        }


        /// <summary>
        /// Finds the map fragment in the container Resource.Id.map through the FragmentManager and
        /// adds a new normal-type map with zoom controls only if none is there. Commit only
        /// schedules the transaction, so the map may not be ready when statusMap is read, which is
        /// why loadData fetches the map again on each tick and checks for null.
        /// </summary>
        public void InitMapFragment()
        {
            statusMapFragment = (MapFragment)FragmentManager.FindFragmentById(Resource.Id.map);

            if (statusMapFragment == null)
            {
                GoogleMapOptions mapOptions = new GoogleMapOptions()
                .InvokeMapType(GoogleMap.MapTypeNormal)
                .InvokeZoomControlsEnabled(true);
                FragmentTransaction fragTx = FragmentManager.BeginTransaction();
                statusMapFragment = MapFragment.NewInstance(mapOptions);
                fragTx.Add(Resource.Id.map, statusMapFragment, "map");
                fragTx.Commit();
                statusMap = statusMapFragment.Map;
            }
        }
        public override void OnDestroyView()
        {
            base.OnDestroyView();
            // Removing the map fragment here means the next OnCreateView finds none, and
            // InitMapFragment then adds a fresh one instead of reusing this one.
            MapFragment f = (MapFragment)FragmentManager.FindFragmentById(Resource.Id.map);
            if (f != null)
                FragmentManager.BeginTransaction().Remove(f).Commit();
        }

    }













    /// <summary>
    /// Declares no members, so it holds no state or behaviour.
    /// </summary>
    public class FragmentTabListener
    {
    }
}
