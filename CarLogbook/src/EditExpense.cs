/*
 * Android activity that creates or edits one expense in the shared logbook held by MainActivity.
 * On creation it fills the form from logbookObject.currentExpense, or from a blank expense when
 * that is null, then wires up autocomplete lists, focus handlers and buttons. The expense date and
 * the reminder date share one picker flow: a flag and a working DateTime record which value is
 * being edited, and a date dialog followed by a time dialog writes back into it. Saving parses the
 * fields, adds the expense or marks it modified, writes it to the database, sets
 * server2.HasNewData and refreshes reminders before finishing with Result.Ok. Deleting asks for
 * confirmation first.
 */
using System;
using System.Globalization;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using BriraVio.CarLogbook.Shared;

namespace CarLogbook
{
    [Activity(Label = "Expense")]
    public class EditExpense : Activity
    {
        /// <summary>
        /// _currentDateSetter is the working value the pickers edit. It is copied from _date or
        /// _dateReminder before a picker opens, and copied back after each dialog step.
        /// </summary>
        private DateTime _date = DateTime.Now, _dateReminder = DateTime.Now, _currentDateSetter;

        /// <summary>
        /// Chooses which of the two date fields receives the picked value.
        /// </summary>
        private Date CurrentDate = Date.Date;

        private EditText cEditTextCost;

        /// <summary>
        /// Date.Date targets the expense date and Reminder targets the reminder date.
        /// </summary>
        private enum Date
        {
            Date,
            Reminder
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.EditExpense);
            cEditTextCost = FindViewById<EditText>(Resource.Id.editTextCost);
            // setupExpenseDetails later replaces _date with the stored date. The working value is
            // set again whenever a date button is clicked.
            _currentDateSetter = _date;
            setupExpenseDetails();

            // checkZero switches these numeric fields between "0" and empty as focus enters or
            // leaves.
            FindViewById<EditText>(Resource.Id.editTextOdometer).FocusChange += checkZero;
            cEditTextCost.FocusChange += checkZero;
            
            var locations = MainActivity.logbookObject.GetExpenseLocations();

            var adapterLocation = new ArrayAdapter<string>(this, Resource.Layout.support_simple_spinner_dropdown_item, locations);
            FindViewById<AutoCompleteTextView>(Resource.Id.autoCompleteTextViewLocation).Adapter = adapterLocation;
            // The keyboard's Next action moves focus from location to odometer. The type field
            // below moves on to location.
            FindViewById<AutoCompleteTextView>(Resource.Id.autoCompleteTextViewLocation).EditorAction +=
                (sender, e) =>
                {
                    if (e.ActionId.Equals(Android.Views.InputMethods.ImeAction.Next))
                        FindViewById<EditText>(Resource.Id.editTextOdometer).RequestFocus();
                };

            var types = MainActivity.logbookObject.GetExpenseTypes();

            var adapter = new ArrayAdapter<string>(this, Resource.Layout.support_simple_spinner_dropdown_item, types);
            FindViewById<AutoCompleteTextView>(Resource.Id.autoCompleteTextViewType).Adapter = adapter;
            FindViewById<AutoCompleteTextView>(Resource.Id.autoCompleteTextViewType).EditorAction +=
                (sender, e) =>
                {
                    if (e.ActionId.Equals(Android.Views.InputMethods.ImeAction.Next))
                        FindViewById<AutoCompleteTextView>(Resource.Id.autoCompleteTextViewLocation).RequestFocus();
                };

            FindViewById<ImageButton>(Resource.Id.ImageButtonSave).Click += (a, b) => saveExpense();

            FindViewById<ImageButton>(Resource.Id.imageButtonDelete).Click += (a, b) =>
            {
                new AlertDialog.Builder(this).SetMessage("Are you sure you want to delete?")
                    .SetPositiveButton("Yes", (d, e) => { deleteExpense(); }).SetTitle("Delete")
                    .SetNegativeButton("No", (g, j) => { }).Show();
            };

            // The target and working value must be set before selectDate, because the dialog opens
            // on _currentDateSetter.
            FindViewById<Button>(Resource.Id.buttonDate).Click += (a, b) =>
            {
                CurrentDate = Date.Date;
                _currentDateSetter = _date;
                selectDate();
            };

            FindViewById<Button>(Resource.Id.buttonDateReminder).Click += (a, b) =>
            {
                CurrentDate = Date.Reminder;
                _currentDateSetter = _dateReminder;
                selectDate();
            };

            FindViewById<AutoCompleteTextView>(Resource.Id.autoCompleteTextViewLocation).FocusChange += showhint;
            FindViewById<AutoCompleteTextView>(Resource.Id.autoCompleteTextViewType).FocusChange += showhint;
        }

        /// <summary>
        /// Opens the suggestion list on any focus change, both when focus is gained and when it is
        /// lost.
        /// </summary>
        private void showhint(object sender, View.FocusChangeEventArgs e)
        {
            (sender as AutoCompleteTextView).ShowDropDown();
        }

        private void selectDate()
        {
            // DatePickerDialog takes a zero-based month, so March (3) is passed as 2.
            new DatePickerDialog(this, HandleDateSet, _currentDateSetter.Year,
                _currentDateSetter.Month - 1, _currentDateSetter.Day).Show();
        }

        private void updateDateButton()
        {
            FindViewById<Button>(Resource.Id.buttonDate).Text = string.Format("{0:dd MMM yyyy HH:mm}", _date);
            // A reminder earlier than now is shown as "Set Reminder" rather than as a date.
            FindViewById<Button>(Resource.Id.buttonDateReminder).Text = _dateReminder < DateTime.Now
                ? "Set Reminder"
                : string.Format("{0:dd MMM yyyy HH:mm}", _dateReminder);
        }

        private void HandleDateSet(object sender, DatePickerDialog.DateSetEventArgs e)
        {
            // The picked date is combined with the previous time of day. For example, an old value
            // at 08:30 and a picked 5 June give 5 June 08:30.
            var oldTime = new TimeSpan(_currentDateSetter.Hour, _currentDateSetter.Minute, _currentDateSetter.Second);
            _currentDateSetter = e.Date.Add(oldTime);

            if (CurrentDate == Date.Date)
                _date = _currentDateSetter;
            else
                _dateReminder = _currentDateSetter;

            updateDateButton();

            // After the date is stored, the 24-hour time dialog is opened next, so date and time
            // are set in two steps.
            new TimePickerDialog(this, HandleTimeSet, _currentDateSetter.Hour, _currentDateSetter.Minute, true).Show();
        }

        private void HandleTimeSet(object sender, TimePickerDialog.TimeSetEventArgs e)
        {
            // Keeps the chosen day and sets the picked hour and minute, with seconds reset to
            // zero.
            _currentDateSetter = new DateTime(_currentDateSetter.Year, _currentDateSetter.Month, _currentDateSetter.Day,
                e.HourOfDay, e.Minute, 0);

            if (CurrentDate == Date.Date)
                _date = _currentDateSetter;
            else
                _dateReminder = _currentDateSetter;

            updateDateButton();
        }

        private void setupExpenseDetails()
        {
            var editExpense = MainActivity.logbookObject.currentExpense;

            // No current expense means a new entry. The blank expense here only supplies the
            // form's starting values and is not stored.
            if (editExpense == null)
                editExpense = new Expense(MainActivity.logbookObject.currentCarName, "", "", "", 0, 0, _date,
                                          _dateReminder, 0, "",-1,Guid.NewGuid(),DateTime.UtcNow);

            FindViewById<AutoCompleteTextView>(Resource.Id.autoCompleteTextViewType).Text = editExpense.Type;
            FindViewById<AutoCompleteTextView>(Resource.Id.autoCompleteTextViewLocation).Text = editExpense.Location;
            FindViewById<EditText>(Resource.Id.editTextOdometer).Text = string.Format("{0}", editExpense.Odometer);
            FindViewById<EditText>(Resource.Id.editTextDetails).Text = editExpense.Details;
            // A reminder odometer of zero or less is shown as an empty field.
            FindViewById<EditText>(Resource.Id.editTextOdometerReminder).Text =
                editExpense.ReminderOdometer > 0 ? string.Format("{0}", editExpense.ReminderOdometer) : "";
            // "0.##" drops trailing zeros, so 12.50 shows as "12.5" and 12 shows as "12".
            cEditTextCost.Text = string.Format("{0:0.##}", editExpense.Cost);
            _date = editExpense.Date;
            // A past reminder is replaced by now, so the picker opens on the current date and
            // time.
            _dateReminder = editExpense.ReminderDate < DateTime.Now ? DateTime.Now : editExpense.ReminderDate;
            updateDateButton();
        }

        private void doExit()
        {
            Finish();
        }

        private void saveExpense()
        {
            var editExpense = MainActivity.logbookObject.currentExpense;
            var newExpense = false;

            if (editExpense == null)
            {
                newExpense = true;
                // A new expense gets 1900-01-01 as its reminder date. The reminder is reassigned a
                // few lines below in every case.
                editExpense = new Expense(MainActivity.logbookObject.currentCarName, "", "", "", 0, 0, _date, new DateTime(1900,1,1), 0,
                                          "",-1,Guid.NewGuid(),DateTime.UtcNow);
            }
            
            // Commas become dots and parsing uses the invariant culture, so "12,5" gives 12.5. If
            // the parse fails, the value is 0.
            double.TryParse(cEditTextCost.Text.Replace(",", "."), NumberStyles.Any,
                            CultureInfo.InvariantCulture, out var cost);
            editExpense.Cost = cost;
            double.TryParse(FindViewById<EditText>(Resource.Id.editTextOdometer).Text.Replace(",", "."),
                            NumberStyles.Any, CultureInfo.InvariantCulture,
                            out var odometer);
            editExpense.Odometer = odometer;
            editExpense.Details = FindViewById<EditText>(Resource.Id.editTextDetails).Text;
            editExpense.Location = FindViewById<AutoCompleteTextView>(Resource.Id.autoCompleteTextViewLocation).Text;
            editExpense.Type = FindViewById<AutoCompleteTextView>(Resource.Id.autoCompleteTextViewType).Text;
            editExpense.Date = _date;
            // A reminder earlier than now is saved as 1900-01-01, the same value a new expense
            // starts with.
            if (_dateReminder < DateTime.Now)
                editExpense.ReminderDate = new DateTime(1900, 1, 1);
            else
                editExpense.ReminderDate = _dateReminder;
            
            double.TryParse(FindViewById<EditText>(Resource.Id.editTextOdometerReminder).Text.Replace(",", "."),
                            NumberStyles.Any, CultureInfo.InvariantCulture,
                            out var reminderOdometer);
            editExpense.ReminderOdometer = reminderOdometer;
            // A new expense is added to the logbook. An existing one is flagged with Modified = 1
            // instead.
            if (newExpense)
                MainActivity.logbookObject.AddExpense(editExpense);
            else
                editExpense.Modified = 1;
            editExpense.DateModified = DateTime.UtcNow;
            
            // The database write comes before the sync flag and the reminder and notification
            // refresh, so those steps see the saved values.
            MainActivity.logbookObject.UpdateDB(editExpense);
            MainActivity.server2.HasNewData = true;

            MainActivity.CheckOdometerReminders();
            MainActivity.RefreshNotifications();
            SetResult(Result.Ok);
            doExit();
        }

        private void deleteExpense()
        {
            var currentExpense = MainActivity.logbookObject.currentExpense;
            // While creating a new expense there is nothing to delete, so the activity just closes
            // without setting a result.
            if (currentExpense == null)
            {
                doExit();
                return;
            }
            if (MainActivity.logbookObject.DeleteExpense(currentExpense))
            {
                SetResult(Result.Ok);
                doExit();
                return;
            }
            // If the delete fails, the activity stays open and only a toast is shown.
            Toast.MakeText(this, "Error, could not delete!", ToastLength.Long).Show();
        }

        private void checkZero(object sender, View.FocusChangeEventArgs e)
        {
            // Leaving an empty field puts "0" in it. Entering a field that holds exactly "0"
            // clears it, so the user can type a value without deleting the zero first.
            if (!e.HasFocus)
            {
                var editText = (EditText) sender;
                if (editText.Text.Length == 0) editText.Text = "0";
            }
            else
            {
                var editText = (EditText) sender;
                if (editText.Text.Equals("0")) editText.Text = "";
            }
        }
    }
}
