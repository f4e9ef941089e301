/*
 * Screen for creating or editing one fuel stop of the shared logbook in
 * MainActivity.logbookObject. OnCreate fills the fields from currentFuelStop, or from a blank stop
 * when it is null, and only then attaches the field handlers. Picking a date leads into a time
 * picker, and typing an odometer reading recomputes the distance from the car's earlier stops.
 * Saving copies every field back, adds a new stop to the logbook or flags an existing one
 * Modified, stores it and finishes with Result.Ok; deleting goes through DeleteFuelStop.
 */
using System;
using System.Globalization;
using System.Linq;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using BriraVio.CarLogbook.Shared;

namespace CarLogbook
{
    [Activity(Label = "Fuel")]
    public class EditFuel : Activity
    {
        /// <summary>
        /// _date holds the chosen date and time until saveFuel copies it into the stop.
        /// </summary>
        private DateTime _date = DateTime.Now;

        private EditText cEditTextOdometer, cEditTextDistance, cEditTextQuantity, cEditTextCost;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.EditFuel);
            cEditTextOdometer = FindViewById<EditText>(Resource.Id.editTextOdometer);
            cEditTextDistance = FindViewById<EditText>(Resource.Id.editTextDistance);
            cEditTextQuantity = FindViewById<EditText>(Resource.Id.editTextQuantity);
            cEditTextCost = FindViewById<EditText>(Resource.Id.editTextCost);
            // The fields are filled before the handlers are attached, so loading a stored odometer
            // does not run updateDistance and overwrite the stored distance.
            setupFuelDetails();

            cEditTextOdometer.FocusChange += checkZero;
            cEditTextDistance.FocusChange += checkZero;
            cEditTextQuantity.FocusChange += checkZero;
            cEditTextCost.FocusChange += checkZero;
            cEditTextOdometer.AfterTextChanged += updateDistance;

            FindViewById<ImageButton>(Resource.Id.ImageButtonSave).Click += (a, b) => saveFuel();

            FindViewById<ImageButton>(Resource.Id.imageButtonDelete).Click += (a, b) =>
            {
                new AlertDialog.Builder(this).SetMessage("Are you sure you want to delete?")
                    .SetPositiveButton("Yes", (d, e) => { deleteFuel(); }).SetTitle("Delete")
                    .SetNegativeButton("No", (g, j) => { }).Show();
            };

            FindViewById<Button>(Resource.Id.buttonDate).Click += (a, b) =>
            {
                // The month is passed minus 1 because DatePickerDialog takes a zero-based month.
                new DatePickerDialog(this, HandleDateSet, _date.Year, _date.Month - 1, _date.Day).Show();
            };
        }

        private void updateDateButton()
        {
            FindViewById<Button>(Resource.Id.buttonDate).Text = string.Format("{0:dd MMM yyyy HH:mm}", _date);
        }

        private void HandleDateSet(object sender, DatePickerDialog.DateSetEventArgs e)
        {
            // Keeps the time of day when only the date is picked; the time picker follows.
            _date = e.Date.Add(new TimeSpan(_date.Hour, _date.Minute, _date.Second));
            updateDateButton();
            new TimePickerDialog(this, HandleTimeSet, _date.Hour, _date.Minute, true).Show();
        }

        private void HandleTimeSet(object sender, TimePickerDialog.TimeSetEventArgs e)
        {
            // Seconds are set to 0, so a picked time is kept to the minute.
            _date = new DateTime(_date.Year, _date.Month, _date.Day, e.HourOfDay, e.Minute, 0);
            updateDateButton();
        }

        private void setupFuelDetails()
        {
            var editFuel = MainActivity.logbookObject.currentFuelStop;

            // A null current stop means a new entry; a blank stop for the current car name, dated
            // when the screen opened, supplies the defaults.
            if (editFuel == null)
                editFuel = new Fuel(MainActivity.logbookObject.currentCarName, _date, 0, 0, 0, true, 0, "", "", "", false, -1, Guid.NewGuid(), DateTime.UtcNow);

            cEditTextOdometer.Text = string.Format("{0}", editFuel.Odometer);
            cEditTextDistance.Text = string.Format("{0}", editFuel.Distance);
            // The 0.## format drops trailing zeros and keeps at most two decimals: 40 shows as 40
            // and 12.5 as 12.5.
            cEditTextQuantity.Text = string.Format("{0:0.##}", editFuel.Quantity);
            cEditTextCost.Text = string.Format("{0:0.##}", editFuel.Cost);
            FindViewById<CheckBox>(Resource.Id.checkBoxFull).Checked = editFuel.Full;
            FindViewById<CheckBox>(Resource.Id.checkBoxPrivate).Checked = editFuel.IsPrivate;
            FindViewById<AutoCompleteTextView>(Resource.Id.autoCompleteTextViewLocation).Text = editFuel.Location;
            FindViewById<EditText>(Resource.Id.editTextDetails).Text = editFuel.Details;
            // Taking the stop's date here makes a new stop show the time the screen opened.
            _date = editFuel.Date;
            updateDateButton();
        }

        private static double parse(EditText editText)
        {
            // Commas become dots and parsing is invariant; text that fails to parse gives 0.
            double.TryParse(editText.Text.Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture, out var num);
            // So "45,5" parses as 45.5, and an empty or non-numeric field as 0.
            return num;
        }

        private void updateDistance(object sender, Android.Text.AfterTextChangedEventArgs e)
        {
            // The distance is driven since the car's previous stop, the highest odometer below this one.
            var odometer = parse(cEditTextOdometer);
            // Example: stops at 1000 and 1400 and a typed 1650 give previous 1400 and distance
            // 250. The stop being edited is left out, and with no lower stop the default equals
            // odometer, so the difference is 0 and the distance field is left unchanged.
            var previous = MainActivity.logbookObject.GetCurrentFuelDataBetweenDates(DateTime.MinValue, DateTime.MaxValue)
                .Where(s => s != MainActivity.logbookObject.currentFuelStop && s.Odometer < odometer).Select(s => s.Odometer).DefaultIfEmpty(odometer).Max();
            if (odometer - previous > 0)
                cEditTextDistance.Text = string.Format("{0}", odometer - previous);
        }

        private void saveFuel()
        {
            var editFuel = MainActivity.logbookObject.currentFuelStop;
            // newFuel decides between adding the stop to the logbook list and flagging the
            // existing one Modified, so that Save writes it again.
            var newFuel = editFuel == null;
            if (newFuel)
                editFuel = new Fuel(MainActivity.logbookObject.currentCarName, _date, 0, 0, 0, true, 0, "", "", "", false, -1, Guid.NewGuid(), DateTime.UtcNow);

            editFuel.Odometer = parse(cEditTextOdometer);
            editFuel.Distance = parse(cEditTextDistance);
            editFuel.Quantity = parse(cEditTextQuantity);
            editFuel.Cost = parse(cEditTextCost);
            editFuel.Full = FindViewById<CheckBox>(Resource.Id.checkBoxFull).Checked;
            editFuel.IsPrivate = FindViewById<CheckBox>(Resource.Id.checkBoxPrivate).Checked;
            editFuel.Location = FindViewById<AutoCompleteTextView>(Resource.Id.autoCompleteTextViewLocation).Text;
            editFuel.Details = FindViewById<EditText>(Resource.Id.editTextDetails).Text;
            editFuel.Date = _date;

            if (newFuel)
                MainActivity.logbookObject.AddFuelStop(editFuel);
            else
                editFuel.Modified = 1;
            // DateModified is set in UTC, like the timestamp given to new stops.
            editFuel.DateModified = DateTime.UtcNow;

            // The stop is stored at once; a new stop has RowId -1, so UpdateDB inserts it and
            // records its new rowid.
            MainActivity.logbookObject.UpdateDB(editFuel);
            MainActivity.server2.HasNewData = true;

            MainActivity.CheckOdometerReminders();
            SetResult(Result.Ok);
            Finish();
        }

        private void deleteFuel()
        {
            var currentFuel = MainActivity.logbookObject.currentFuelStop;
            if (currentFuel == null)
            {
                // With no current stop nothing was stored, so the screen closes without setting
                // Result.Ok.
                Finish();
                return;
            }
            if (MainActivity.logbookObject.DeleteFuelStop(currentFuel))
            {
                SetResult(Result.Ok);
                Finish();
                return;
            }
            // After a failed write the record stays in the list and the screen stays open.
            Toast.MakeText(this, "Error, could not delete!", ToastLength.Long).Show();
        }

        private void checkZero(object sender, View.FocusChangeEventArgs e)
        {
            // An empty field becomes "0" on leaving it, and a lone "0" is cleared on entering it.
            var editText = (EditText)sender;
            if (!e.HasFocus && editText.Text.Length == 0)
                editText.Text = "0";
            else if (e.HasFocus && editText.Text.Equals("0"))
                editText.Text = "";
        }
    }
}
