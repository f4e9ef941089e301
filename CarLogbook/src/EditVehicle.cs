/*
 * Lets the user create, edit or delete a vehicle held by the shared logbook object on
 * MainActivity. OnCreate binds the eight text fields and fills them from the logbook's current
 * car. When no car is current it only generates a name, and saving then adds a new car. Saving
 * copies the fields into the car, rejects a name clash, writes it through the logbook and flags
 * the sync server that data changed. Deleting asks for confirmation first, and both successful
 * paths set an Ok result and finish the activity.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using BriraVio.CarLogbook.Shared;
using System;

namespace CarLogbook
{
    [Activity(Label = "Vehicle")]
    public class EditVehicle : Activity
    {
        /// <summary>
        /// Input fields bound in OnCreate; SetupCarDetails and SaveCar read and write them, so they
        /// must be found before either runs.
        /// </summary>
        private EditText cname;
        private EditText cmake;
        private EditText cmodel;
        private EditText cyear;
        private EditText cplates;
        private EditText cengine;
        private EditText cvin;
        private EditText cother;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.EditCar);

            // Find our controls
            cname = FindViewById<EditText>(Resource.Id.ecnamet);

            cmake = FindViewById<EditText>(Resource.Id.ecmaket);
            cmodel = FindViewById<EditText>(Resource.Id.ecmodelt);
            cyear = FindViewById<EditText>(Resource.Id.ecyeart);
            cplates = FindViewById<EditText>(Resource.Id.ecplatest);
            cengine = FindViewById<EditText>(Resource.Id.ecenginet);
            cvin = FindViewById<EditText>(Resource.Id.ecvint);
            cother = FindViewById<EditText>(Resource.Id.ecothert);

            // Runs only after every field is bound, because it writes to each of them.
            SetupCarDetails();
            FindViewById<ImageButton>(Resource.Id.savecar).Click += (a, b) =>
            {
                SaveCar();
            };
            FindViewById<ImageButton>(Resource.Id.deletecar).Click += (a, b) =>
            {
                // Deletion happens only from the Yes button; No just dismisses the dialog.
                new AlertDialog.Builder(this).SetMessage("Are you sure you want to delete?").SetPositiveButton("Yes", (d, e) => { DeleteCar(); })
                    .SetTitle("Delete").SetNegativeButton("No", (g, j) => { }).Show();
            };
        }

        private void SetupCarDetails()
        {
            var c = MainActivity.logbookObject.CurrentCar;
            if (c == null)
            {
                // With no current car the screen is adding one, so only the name is prefilled and
                // the other fields start empty.
                cname.Text = MainActivity.logbookObject.NextRandomName();
            }
            else
            {
                cname.Text = c.Carname;
                cmake.Text = c.Make;
                cmodel.Text = c.Model;
                cyear.Text = c.Year;
                cengine.Text = c.Engine;
                cvin.Text = c.Vin;
                cplates.Text = c.Plates;
                cother.Text = c.Details;
            }
        }

        private void DoExit()
        {
            Finish();
        }

        private void SaveCar()
        {
            var c = MainActivity.logbookObject.CurrentCar;
            bool isAdd = false;
            if (c == null)
            {
                isAdd = true;
                // Starting values for a new car; every text property is overwritten from the
                // inputs below before the car is stored.
                c = new Car(cname.Text, "", "", "", "", "", "", "", "", -1, Guid.NewGuid(), DateTime.UtcNow);
            }

            // Captured before the inputs are copied in, so a rename can be detected afterwards;
            // for a new car it already equals the typed name.
            var prevName = c.Carname;

            // A new car's name is always checked; an existing car's only when the name changed, so
            // saving it under its own name is not rejected as a clash with itself.
            if ((isAdd || cname.Text != prevName) && MainActivity.logbookObject.carnameexists(cname.Text))
            {
                HideKeyboard();
                Toast.MakeText(this, "A car with this name already exists, please choose a new name", ToastLength.Long).Show();
                return;
            }

            c.Carname = cname.Text;
            c.Details = cother.Text;
            c.Engine = cengine.Text;
            c.Make = cmake.Text;
            c.Model = cmodel.Text;
            c.Plates = cplates.Text;
            c.Vin = cvin.Text;
            c.Year = cyear.Text;
            // Only new cars are handed to the logbook here; an existing car is instead marked
            // modified.
            if (isAdd)
            {
                MainActivity.logbookObject.addCar(c);
            }
            else
            {
                c.Modified = 1;
            }

            // Last change was my local device
            c.DateModified = DateTime.UtcNow;
            
            // A rename is reported to the logbook separately from the record update; on add the
            // names match, so this does not run.
            if (prevName != c.Carname)
            {
                MainActivity.logbookObject.changeCarName(prevName, c.Carname);
            }

            MainActivity.logbookObject.UpdateDB(c);

            MainActivity.logbookObject.selectCar(c);

            // Wakes Server2's wait loop, which checks this flag once a second, so a sync pass
            // starts soon rather than after up to a minute.
            MainActivity.server2.HasNewData = true;

            SetResult(Android.App.Result.Ok);
            DoExit();
        }

        private void HideKeyboard()
        {
            InputMethodManager inputManager = (InputMethodManager)this.GetSystemService(Context.InputMethodService); 
            // The keyboard is hidden only when an input method is currently taking text.
            if (inputManager.IsAcceptingText)
                inputManager.HideSoftInputFromWindow(this.CurrentFocus.WindowToken, HideSoftInputFlags.None);
        }
        
        private void DeleteCar()
        {
            // With no current car there is nothing to delete, so the screen closes without setting
            // a result.
            var c = MainActivity.logbookObject.CurrentCar;
            if (c == null)
            {
                DoExit();
                return;
            }

            if (MainActivity.logbookObject.DeleteCar(c))
            {
                SetResult(Android.App.Result.Ok);
                DoExit();
            }
            else
            {
                // On failure the activity stays open and no result is set.
                RLog.Log("Error, could not delete Record", RLog.LogType.Error);
                Toast.MakeText(this, "Error, could not delete!", ToastLength.Long).Show();
            }
        }
    }
}
