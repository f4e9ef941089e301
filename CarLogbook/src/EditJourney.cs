/*
 * Edits or creates one journey record in the shared logbook held on MainActivity.logbookObject.
 * OnCreate binds the views and fills them from currentJourney, or from blank defaults when it is
 * null. It then attaches focus and text handlers that keep the odometer readings, distance and
 * claim total consistent, and adapters that offer earlier locations, odometer values and rates.
 * Every numeric field is parsed with commas turned into dots under the invariant culture, so text
 * that does not parse counts as 0. Saving copies the fields back into the journey, persists it,
 * flags the sync server and finishes with Result.Ok. Deleting asks for confirmation first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BriraVio.CarLogbook.Shared;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Widget;
using Android.Views;
using Android.Runtime;
using Android.Util;
using Android.Support.V4.Content;
using Android.Support.V4.App;
using Android.Graphics;
using Android.Text;

namespace CarLogbook
{
    [Activity(Label = "Journey")]
    public class EditJourney : Activity
    {
        /// <summary>
        /// Start and end date-times of the journey. Both default to now, are replaced by the loaded
        /// journey's dates in setupJourneyDetails, and are changed through the date-then-time
        /// picker chain.
        /// </summary>
        DateTime _date = DateTime.Now;
        DateTime _dateEnd = DateTime.Now;

        EditText etJourneyDistance;
        EditText etJourneyCosts;
        EditText etJourneyOdoEnd;
        EditText etJourneyDetails;
        AutoCompleteTextView atvJourneyDeparture;
        AutoCompleteTextView atvJourneyDestination;
        AutoCompleteTextView atvJourneyType;
        AutoCompleteTextView atvJourneyOdoStart;
        AutoCompleteTextView atvClaimRate;
        CheckBox journeyPrivate;
		TextView tvClaimTotal;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // Create your application here
            SetContentView(Resource.Layout.editjourney);

			atvJourneyOdoStart = FindViewById<AutoCompleteTextView>(Resource.Id.editjourneyOdoStart);
			etJourneyDistance = FindViewById<EditText>(Resource.Id.editjourneyDistance);
			etJourneyCosts = FindViewById<EditText>(Resource.Id.editjourneyCosts);
			etJourneyOdoEnd = FindViewById<EditText>(Resource.Id.editjourneyOdoEnd);
			etJourneyDetails = FindViewById<EditText>(Resource.Id.editjourneyDetails);
			atvJourneyDeparture = FindViewById<AutoCompleteTextView>(Resource.Id.editjourneyDeparture);
			atvJourneyDestination = FindViewById<AutoCompleteTextView>(Resource.Id.editjourneyDestination);
			atvJourneyType = FindViewById<AutoCompleteTextView>(Resource.Id.editjourneyType);
			journeyPrivate = FindViewById<CheckBox>(Resource.Id.editjourneyBusiness);
			atvClaimRate = FindViewById<AutoCompleteTextView>(Resource.Id.editjourneyClaimRate);
			tvClaimTotal = FindViewById<TextView>(Resource.Id.editjourneyClaimTotal);

            // Fields are filled before any handler is attached, so writing the stored end odometer
            // here does not fire updateDistance.
            setupJourneyDetails();

			// Handlers on one event run in the order they were added, so checkZero runs first. For
			// example, when the empty start odometer loses focus it becomes "0" before
			// determinePreviousDistance sees it, which then skips.
			etJourneyCosts.FocusChange += checkZero;
			etJourneyDistance.FocusChange += checkZero;
			etJourneyDistance.FocusChange += updateClaim;
			etJourneyOdoEnd.FocusChange += checkZero;
			// This fires on every text change, including the end value written by
			// determinePreviousDistance.
			etJourneyOdoEnd.AfterTextChanged += updateDistance;
			atvJourneyOdoStart.FocusChange += checkZero;
			atvJourneyOdoStart.FocusChange += determinePreviousDistance;

			atvJourneyOdoStart.FocusChange += showhint;
			atvJourneyDestination.FocusChange += showhint;
			atvJourneyDeparture.FocusChange += showhint;
			atvClaimRate.FocusChange += checkZero;
			atvClaimRate.FocusChange += updateClaim;
			atvClaimRate.FocusChange += showhint;

			// Shows the claim for the loaded distance and rate before the user edits anything.
			updateClaim();

            // lets fill in the last odometer.
            atvJourneyDeparture.Adapter = new ArrayAdapter<string>(this, Resource.Layout.list_item, MainActivity.logbookObject.GetJourneyLocations());
            atvJourneyDestination.Adapter = new ArrayAdapter<string>(this, Resource.Layout.list_item, MainActivity.logbookObject.GetJourneyLocations());

			// Takes OdometerEnd of the first entry from GetCurrentJourneyData. With no entries,
			// FirstOrDefault gives 0 and the start-odometer suggestion list is left empty.
			double lastOdometer = MainActivity.logbookObject.GetCurrentJourneyData().Select(s => s.OdometerEnd).FirstOrDefault();
			atvJourneyOdoStart.Adapter = new ArrayAdapter<string>(this, Resource.Layout.list_item, lastOdometer == 0 ? new List<String>() : new List<String>() { lastOdometer.ToString() });
            atvClaimRate.Adapter = new ArrayAdapter<string>(this, Resource.Layout.list_item, MainActivity.logbookObject.GetLastRates().Select(s => s.ToString()).ToArray());

            // Keyboard Next moves departure → destination → start odometer → end odometer, and
            // type → details.
            atvJourneyDeparture.EditorAction += delegate(object sender, TextView.EditorActionEventArgs e)
            {
                if (e.ActionId == Android.Views.InputMethods.ImeAction.Next) 
                    atvJourneyDestination.RequestFocus();
            };

            atvJourneyDestination.EditorAction += delegate(object sender, TextView.EditorActionEventArgs e)
            {
                if (e.ActionId == Android.Views.InputMethods.ImeAction.Next) 
                    atvJourneyOdoStart.RequestFocus();
            };

            atvJourneyOdoStart.EditorAction += delegate(object sender, TextView.EditorActionEventArgs e)
            {
                if (e.ActionId == Android.Views.InputMethods.ImeAction.Next)
                    etJourneyOdoEnd.RequestFocus();
            };

            atvJourneyType.EditorAction += delegate(object sender, TextView.EditorActionEventArgs e)
            {
                if (e.ActionId == Android.Views.InputMethods.ImeAction.Next)
                    etJourneyDetails.RequestFocus();
            };

            FindViewById<ImageButton>(Resource.Id.editjourneySaveButton).Click += delegate
            {
                saveJourney();
            };

            // The journey is deleted only after "Yes"; "No" just dismisses the dialog.
            FindViewById<ImageButton>(Resource.Id.editjourneyDeleteButton).Click += delegate
            {
                var alert = new Android.App.AlertDialog.Builder(this);
                alert.SetMessage("Are you sure you want to delete?");

                alert.SetPositiveButton("Yes", (d, e) =>
                {
                    deleteJourney();
                });

                alert.SetTitle("Delete");

                alert.SetNegativeButton("No", (g, j) =>
                {
                    
                });

                alert.Show();
            };

            FindViewById<Button>(Resource.Id.editjourneyButtonStart).Click += delegate
            {
                selectDate();
            };
            FindViewById<Button>(Resource.Id.editjourneyButtonEnd).Click += delegate
            {
                selectDateEnd();
            };
        }

		void updateClaim(object sender, View.FocusChangeEventArgs e)
		{
			updateClaim();
		}

		/// <summary>
		/// Multiplies distance by rate, so an empty or unparsable field gives a total of 0, which
		/// clears the label. For example, distance "40" and rate "0,25" give 10, shown as "Claim:
		/// &lt;currency unit&gt; 10.00".
		/// </summary>
		void updateClaim()
		{
			double distance;
			double.TryParse(etJourneyDistance.Text.Replace(",", "."), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out distance);
			double rate;
			double.TryParse(atvClaimRate.Text.Replace(",", "."), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out rate);

			double total = rate * distance;
			if (total != 0)
				tvClaimTotal.Text = string.Format("Claim: {0} {1:0.00}", MainActivity.currencyunit, total);
			else
				tvClaimTotal.Text = "";
		}

		/// <summary>
		/// Prefills an untouched entry: start odometer set and not "0" while distance and end
		/// odometer are both still "0". It runs on both focus gain and loss. It looks up the
		/// distance stored for this departure/destination pair and, if positive, sets it. For
		/// example, start 1000 and last 25 give distance "25" and end "1025". Writing the end text
		/// triggers updateDistance, which recomputes the same 25 and refreshes the claim.
		/// </summary>
		void determinePreviousDistance(Object sender, View.FocusChangeEventArgs e)
		{
			if (atvJourneyOdoStart.Text.Length != 0)
				if (!atvJourneyOdoStart.Text.Equals("0") && etJourneyDistance.Text.Equals("0") && etJourneyOdoEnd.Text.Equals("0"))
				{
					string depart = atvJourneyDeparture.Text;
					string dest = atvJourneyDestination.Text;

					double last = MainActivity.logbookObject.GetUniqueJourneyDistanceFor(depart, dest);
					if (last > 0)
					{
						etJourneyDistance.Text = string.Format("{0}", last);
						double beginOdo;
						double.TryParse(atvJourneyOdoStart.Text.Replace(",", "."), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out beginOdo);
						etJourneyOdoEnd.Text = string.Format("{0}", beginOdo + last);
					}
				}
		}

		/// <summary>
		/// Only on gaining focus: waits about 100 ms on a worker task without blocking the UI
		/// thread, then opens the sender's suggestion dropdown.
		/// </summary>
		async void showhint(Object sender, View.FocusChangeEventArgs e)
		{ 
			if (e.HasFocus)
			{
				await System.Threading.Tasks.Task.Run(() => System.Threading.Thread.Sleep(100));

				(sender as AutoCompleteTextView).ShowDropDown();
			}
		}

		/// <summary>
		/// Distance is overwritten only when the end reading exceeds the start. For example, start
		/// 1000 and end 1025 give "25". When end ≤ start, as while a shorter number is still being
		/// typed, the distance keeps its current text. The claim is recomputed either way.
		/// </summary>
		void updateDistance(object sender, Android.Text.AfterTextChangedEventArgs e)
		{
			double beginOdo;
			double.TryParse(atvJourneyOdoStart.Text.Replace(",", "."), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out beginOdo);
			double endOdo;
			double.TryParse(etJourneyOdoEnd.Text.Replace(",", "."), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out endOdo);

			double diff = endOdo - beginOdo;
			if (diff > 0)
				etJourneyDistance.Text = string.Format("{0}", diff);

			updateClaim();
		}

        void selectDate()
        {
            // Android's date picker counts months from 0, hence Month - 1.
            DatePickerDialog dateDlg = new DatePickerDialog(this, HandleDateSet, this._date.Year, this._date.Month - 1, this._date.Day);
            dateDlg.Show();
        }

        void selectDateEnd()
        {
            DatePickerDialog dateDlg = new DatePickerDialog(this, HandleDateEndSet, this._dateEnd.Year, this._dateEnd.Month - 1, this._dateEnd.Day);
            dateDlg.Show();
        }

        void updateDateButton()
        {
            FindViewById<Button>(Resource.Id.editjourneyButtonStart).Text = string.Format("{0:dd MMM yyyy HH:mm}", _date);
            FindViewById<Button>(Resource.Id.editjourneyButtonEnd).Text = string.Format("{0:dd MMM yyyy HH:mm}", _dateEnd);
        }

        /// <summary>
        /// Moves the previous time of day onto the picked date, then opens a 24-hour time picker
        /// for the start time. HandleTimeSet then replaces hour and minute and sets seconds to 0.
        /// </summary>
        void HandleDateSet(object sender, DatePickerDialog.DateSetEventArgs e)
        {
            TimeSpan t = new TimeSpan(this._date.Hour, this._date.Minute, this._date.Second);
            this._date = e.Date.Add(t);
            updateDateButton();

            TimePickerDialog dlg = new TimePickerDialog(this, HandleTimeSet, this._date.Hour, this._date.Minute, true);
            dlg.Show();
        }

        void HandleTimeSet(object sender, TimePickerDialog.TimeSetEventArgs e)
        {
            this._date = new DateTime(this._date.Year, this._date.Month, this._date.Day, e.HourOfDay, e.Minute, 0);
            updateDateButton();
        }

        /// <summary>
        /// Same chain as HandleDateSet, applied to the end date-time.
        /// </summary>
        void HandleDateEndSet(object sender, DatePickerDialog.DateSetEventArgs e)
        {
            TimeSpan t = new TimeSpan(this._dateEnd.Hour, this._dateEnd.Minute, this._dateEnd.Second);
            this._dateEnd = e.Date.Add(t);
            updateDateButton();

            TimePickerDialog dlg = new TimePickerDialog(this, HandleTimeEndSet, this._dateEnd.Hour, this._dateEnd.Minute, true);
            dlg.Show();
        }

        void HandleTimeEndSet(object sender, TimePickerDialog.TimeSetEventArgs e)
        {
            this._dateEnd = new DateTime(this._dateEnd.Year, this._dateEnd.Month, this._dateEnd.Day, e.HourOfDay, e.Minute, 0);
            updateDateButton();
        }

        /// <summary>
        /// A null currentJourney means a new entry: a blank Journey for the current car and default
        /// dates supplies the field values. This object is only read here; saveJourney builds its
        /// own. Cost and rate use "0.##", so 3.5 shows "3.5" and 0 shows "0".
        /// </summary>
        void setupJourneyDetails()
        {
            Journey editDetails = MainActivity.logbookObject.currentJourney;
            if (editDetails == null)
                editDetails = new Journey(MainActivity.logbookObject.currentCarName, this._date, this._dateEnd, 0, 0, 0, "", "", "", 0, "", false, 0, "", -1, Guid.NewGuid(), DateTime.UtcNow);

            atvJourneyDeparture.Text = editDetails.Departure;
            atvJourneyDestination.Text = editDetails.Destination;
            atvJourneyType.Text = editDetails.Type;

            atvJourneyOdoStart.Text = string.Format("{0}", editDetails.OdometerStart);
            etJourneyOdoEnd.Text = string.Format("{0}", editDetails.OdometerEnd);
            etJourneyDistance.Text = string.Format("{0}", editDetails.Distance);

            etJourneyCosts.Text = string.Format("{0:0.##}",editDetails.Cost);

            etJourneyDetails.Text = editDetails.Details;

            journeyPrivate.Checked = editDetails.IsPrivate;

			atvClaimRate.Text = string.Format("{0:0.##}", editDetails.Rate);
            _date = editDetails.Date;
            _dateEnd = editDetails.EndDate;
            this.updateDateButton();
        }

        void doExit()
        {
            this.Finish();
        }

        /// <summary>
        /// Reads currentJourney again so an existing record is changed in place. When it is null, a
        /// new Journey is built and added to the logbook. Unparsable numbers are stored as 0.
        /// </summary>
        void saveJourney()
        {
            Journey editDetails = MainActivity.logbookObject.currentJourney;

            var isnew = false;
            if (editDetails == null)
            {
                isnew = true;
                editDetails = new Journey(MainActivity.logbookObject.currentCarName, this._date, this._dateEnd, 0, 0, 0, "", "", "", 0, "", false, 0, "", -1, Guid.NewGuid(), DateTime.UtcNow);
            }

            double beginOdo;
            double.TryParse(atvJourneyOdoStart.Text.Replace(",", "."), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out beginOdo);
            double endOdo;
            double.TryParse(etJourneyOdoEnd.Text.Replace(",", "."), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out endOdo);
            double distance;
            double.TryParse(etJourneyDistance.Text.Replace(",", "."), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out distance);

            double cost;
            double.TryParse(etJourneyCosts.Text.Replace(",", "."), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out cost);

			double rate;
			double.TryParse(atvClaimRate.Text.Replace(",", "."), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out rate);

            editDetails.Departure = atvJourneyDeparture.Text;
            editDetails.Destination = atvJourneyDestination.Text;
            editDetails.OdometerStart = beginOdo;
            editDetails.OdometerEnd = endOdo;
            editDetails.Distance = distance;
            editDetails.Cost = cost;
            editDetails.Details = etJourneyDetails.Text;
            editDetails.Type = atvJourneyType.Text;
            editDetails.IsPrivate = journeyPrivate.Checked;
			editDetails.Rate = rate;
			editDetails.Date = this._date;
            editDetails.EndDate = this._dateEnd;

            // New records are added first; both paths then stamp DateModified and go through
            // UpdateDB.
            if (isnew)
            {
                MainActivity.logbookObject.AddJourney(editDetails);
            }
            else
            {
                // Marks an existing record as changed.
                editDetails.Modified = 1;
            }

            editDetails.DateModified = DateTime.UtcNow;
            MainActivity.logbookObject.UpdateDB(editDetails);

            // Reminders are checked after the new odometer values are stored.
            MainActivity.CheckOdometerReminders();

            // Tells the sync server that there is data to send.
            MainActivity.server2.HasNewData = true;

            this.SetResult(Result.Ok);
            doExit();
        }

        /// <summary>
        /// A new, unsaved entry has nothing to delete, so the screen just closes without setting a
        /// result. If DeleteJourney fails, the screen stays open and shows a toast.
        /// </summary>
        void deleteJourney()
        {
            Journey editDetails = MainActivity.logbookObject.currentJourney;
            if (editDetails == null)
            {
                doExit();
                return;
            }
            if (MainActivity.logbookObject.DeleteJourney(editDetails))
            {
                this.SetResult(Result.Ok);
                doExit();
            }
            else
            {
                Toast.MakeText(this, "Error, could not delete!", ToastLength.Long).Show();
            }
        }

		/// <summary>
		/// Keeps an empty field from reaching the parsers as "". On focus loss, empty text becomes
		/// "0". On focus gain, exactly "0" is cleared so typing starts fresh. Any other value, such
		/// as "0.0" or "12", is left unchanged.
		/// </summary>
		void checkZero(Object sender, View.FocusChangeEventArgs e)
		{
            if (!e.HasFocus)
            {
                EditText editText = (EditText)sender;
				if (editText.Text.Length == 0)
                {
                    editText.Text = "0";
                }
            }
            else
            {
                EditText editText = (EditText)sender;
                if (editText.Text.Equals("0"))
                {
                    editText.Text = "";
                }
            }
		}

    }
}
