/*
 * Shows the logbook data behind the view last open in MainActivity as full-screen landscape
 * OxyPlot charts. OnCreate picks a list of chart factories from MainActivity._lastView. The
 * prev/next buttons move index through that list with wraparound, and the day/month/year buttons
 * set plottype and rebuild the current chart. Each factory reads current data from
 * MainActivity.logbookObject and turns it into date/value points grouped by plottype. It then
 * passes them to CreatePlotModel, which adds the axes, the data line, max and min markers and
 * dashed max, min and average lines; the expense pie goes through CreatePlotModelPie instead.
 * plottype is read both by the factories and by CreatePlotModel, so it must be set before a
 * factory is invoked.
 */
using Android.App;
using Android.OS;
using Android.Views;
using BriraVio.CarLogbook.Shared;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using OxyPlot.Xamarin.Android;
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Widget;
using Android.Content.PM;

namespace CarLogbook
{
    [Activity (Label = "Graph",ScreenOrientation=ScreenOrientation.Landscape)]			
	public class GraphActivity : Activity
	{
		/// <summary>
		/// Field initializers run when the activity instance is constructed, so these units and the
		/// consumption type are captured once; later changes to the MainActivity statics show up
		/// only after this screen is opened again.
		/// </summary>
		int consumptiontype = MainActivity.consumptiontype;
		string consstr = MainActivity.consumptiontypestring;
		string quantityunit = MainActivity.quantityunit;
		string currencyunit = MainActivity.currencyunit;
		string distanceunit = MainActivity.distanceunit;

		/// <summary>
		/// Stores factories rather than finished models, so each chart is built only when shown and
		/// reads the data and plottype current at that moment.
		/// </summary>
		List<Func<PlotModel>> models = new List<Func<PlotModel>>();
		
		enum PlotType { Day, Month, Year}
		/// <summary>
		/// Left uninitialized, so it starts as Day, the enum's first value, until one of the
		/// day/month/year buttons is pressed.
		/// </summary>
		PlotType plottype;

		/// <summary>
		/// Position in models; PrevClick and NextClick keep it within 0..models.Count-1 by wrapping
		/// around.
		/// </summary>
		int index = 0;

		PlotView view; //the view containing the plotted graph

		protected override void OnCreate(Bundle bundle)
		{

			base.OnCreate(bundle); 


			// Android requires RequestWindowFeature to be called before SetContentView, which is
			// why it comes ahead of the layout inflation below.
			RequestWindowFeature(WindowFeatures.NoTitle);
            this.Window.SetFlags(Android.Views.WindowManagerFlags.Fullscreen, Android.Views.WindowManagerFlags.Fullscreen);
            this.Window.DecorView.SystemUiVisibility = (StatusBarVisibility)(SystemUiFlags.LowProfile |
                                                                                        SystemUiFlags.HideNavigation |
                                                                                        SystemUiFlags.Fullscreen |
                                                                                        SystemUiFlags.Immersive |
                                                                                        SystemUiFlags.ImmersiveSticky);


            //adding graphs to list and you can browse graphs by using < > buttons
            if (MainActivity._lastView == (int)ViewEnum.Fuel)
            {
                // Fuel view: six charts, shown in this order when pressing next from the first
                // one.
                models.AddRange(new Func<PlotModel>[] { ConsGraph, CostGraph, CostPerKmGraph, DisGraph
                    , QuaGraph, DisPerDayGraph });
            }
            else if (MainActivity._lastView == (int)ViewEnum.Expenses)
            {
                models.AddRange(new Func<PlotModel>[] { ExpensesPie, ExpenseCosts  });
            }
            else if (MainActivity._lastView == (int)ViewEnum.Journeys)
			{
				models.AddRange (new Func<PlotModel>[] { JourneyDistance});
			}

			SetContentView (Resource.Layout.graph);
			view = FindViewById<PlotView> (Resource.Id.graph);

			//< > buttons
			var next = FindViewById<ImageButton> (Resource.Id.next);
			var prev = FindViewById<ImageButton> (Resource.Id.prev);

			next.Click += NextClick;
			prev.Click += PrevClick;

			var back = FindViewById<Button> (Resource.Id.back);
			back.Click+= (s, e) => {
				Finish ();
			};

			//if there are no graphs for this view, show nothing
			if (index >= models.Count) {
				// With an empty list the day/month/year handlers are never attached, while
				// prev/next are already wired and check for an empty list themselves.
				return;}

			//create the model, this contains plot, style, axises
			view.Model = models [index] ();
			var day = FindViewById<Button> (Resource.Id.day);
			var month = FindViewById<Button> (Resource.Id.month);
			var year = FindViewById<Button> (Resource.Id.year);

			//day, month , year buttons
			day.Click += (s, e) => {
				plottype = PlotType.Day;
				// Changing grouping rebuilds the whole model by re-invoking the current factory,
				// which re-reads the data.
				view.Model = models [index] ();
			};
			month.Click += (s, e) => {
				plottype = PlotType.Month;
				view.Model = models [index] ();
			};
			year.Click += (s, e) => {
				plottype = PlotType.Year;
				view.Model = models [index] ();
			};
		}

		//previous graphic
		void PrevClick (object sender, EventArgs e)
		{
			if (models.Count == 0)
				return;
			// Wraps backwards: with six charts, index 0 becomes -1 and then 5.
			index--;
			if (index < 0) {
				index = models.Count-1;
			}
			view.Model = models [index] ();
		}


		//next graphic
		void NextClick (object sender, EventArgs e)
		{
			if (models.Count == 0)
				return;
			// Wraps forwards: with six charts, index 5 becomes 6, and 6 % 6 gives 0.
			index++;
			index %= models.Count;
			view.Model = models [index] ();
		}


		//grath drawing , helper methods
		PlotModel ConsGraph()
		{
			List<KeyValuePair<DateTime,double>> points = new List<KeyValuePair<DateTime, double>> ();

			//get current fuel data and order it by odoemeter ( odometer ordering, so we can calculate consumption)
			List<Fuel> fuels = MainActivity.logbookObject.GetCurrentFuelData ().OrderBy (s => s.Odometer).ToList ();

			//if there are no fuel data, show nothing
			if (fuels.Count == 0) {
				return new PlotModel ();
			}


			// The steps below assign Distance and Quantity, and they do so on the objects returned
			// by Copy() rather than on those in the list from GetCurrentFuelData.
			fuels = fuels.Select (s => s.Copy()).ToList();

            if (fuels.Count > 0)
            {
                // The lowest-odometer entry has no earlier entry to measure against, so its
                // distance and quantity are zeroed and add nothing to the sums.
                fuels[0].Distance = 0;
                fuels[0].Quantity = 0;
            }
			for (int i = 1; i < fuels.Count; i++) {
				var f1 = fuels [i];
				var f2 = fuels [i - 1];

                // Each entry is checked against the one just below it in odometer order; a failing
                // pair has its later entry zeroed, so it drops out of grouped sums and the overall
                // average but still yields a Day point.
                if (!Fuel.CanCalculateConsumption(f1, f2))
                {
                    f1.Distance = 0;
                    f1.Quantity = 0;
                }

			}

			//sum consumption according to graph type 
			if (plottype == PlotType.Day) {
				points.AddRange (fuels.Select (s => new KeyValuePair<DateTime,double>(s.Date,s.Consumption(consumptiontype)) ));
			} else if (plottype == PlotType.Year) {
				var groups = fuels.GroupBy (s => s.Date.Year);
				// A period's consumption comes from summed distance and summed quantity rather
				// than averaging entry values: entries of 400 and 600 distance with 30 and 40
				// quantity give CalculateConsumption(1000, 70, consumptiontype).
				points.AddRange (groups.Select (s => new KeyValuePair<DateTime,double>(new DateTime(s.Key,1,1),Fuel.CalculateConsumption(s.Sum(ss=>ss.Distance),s.Sum(ss=>ss.Quantity),consumptiontype)) ));
			} else if (plottype == PlotType.Month) {
				var groups = fuels.GroupBy (s =>new {s.Date.Year,s.Date.Month});
				points.AddRange (groups.Select (s => new KeyValuePair<DateTime,double>(new DateTime(s.Key.Year,s.Key.Month,1),Fuel.CalculateConsumption(s.Sum(ss=>ss.Distance),s.Sum(ss=>ss.Quantity),consumptiontype)) ));
			}
			

			// The average line is computed the same way over every copied entry, using the zeroed
			// values.
			return CreatePlotModel(points,"Consumption ("+consstr+")", Fuel.CalculateConsumption(fuels.Sum (ss => ss.Distance),fuels.Sum (ss => ss.Quantity),consumptiontype));
		}


		PlotModel CostGraph()
		{
			List<KeyValuePair<DateTime,double>> points = new List<KeyValuePair<DateTime, double>> ();
			List<Fuel> fuels = MainActivity.logbookObject.GetCurrentFuelData ().OrderBy (s => s.Odometer).ToList ();
			if (fuels.Count == 0) {
				return new PlotModel ();
			}
			fuels = fuels.Select (s => s.Copy()).ToList();
			foreach (var fuel in fuels) {
				// Cost is dropped where there is no quantity, so grouped sums ignore such entries;
				// their Day value is 0/0, NaN, which CreatePlotModel leaves out of min and max.
				if (fuel.Quantity == 0) {
					fuel.Cost = 0;
				}
			}
			if (plottype == PlotType.Day) {
				points.AddRange (fuels.Select (s => new KeyValuePair<DateTime,double>(s.Date,s.Cost/s.Quantity) ));
			} else if (plottype == PlotType.Year) {
				var groups = fuels.GroupBy (s => s.Date.Year);
				// Price per unit weighted by quantity: costs 60 and 45 for quantities 40 and 30
				// give 105/70 = 1.5.
				points.AddRange (groups.Select (s => new KeyValuePair<DateTime,double>(new DateTime(s.Key,1,1),s.Sum (ss => ss.Cost)/s.Sum (ss => ss.Quantity)) ));
			} else if (plottype == PlotType.Month) {
				var groups = fuels.GroupBy (s =>new {s.Date.Year,s.Date.Month});
				points.AddRange (groups.Select (s => new KeyValuePair<DateTime,double>(new DateTime(s.Key.Year,s.Key.Month,1),s.Sum (ss => ss.Cost)/s.Sum (ss => ss.Quantity)) ));
			}


			return CreatePlotModel(points,"Fuel Cost ("+currencyunit+"/"+quantityunit+")",fuels.Sum (ss => ss.Cost)/fuels.Sum (ss => ss.Quantity));
		}


		PlotModel CostPerKmGraph()
		{
			List<KeyValuePair<DateTime,double>> points = new List<KeyValuePair<DateTime, double>> ();
			List<Fuel> fuels = MainActivity.logbookObject.GetCurrentFuelData ().OrderBy (s => s.Odometer).ToList ();
			if (fuels.Count == 0) {
				return new PlotModel ();
			}
			fuels = fuels.Select (s => s.Copy()).ToList();
			foreach (var fuel in fuels) {
				// Same treatment keyed on distance: cost of an entry with zero distance is dropped
				// from the sums, and its Day value becomes 0/0.
				if (fuel.Distance == 0) {
					fuel.Cost = 0;
				}
			}
			if (plottype == PlotType.Day) {
				points.AddRange (fuels.Select (s => new KeyValuePair<DateTime,double>(s.Date,s.Cost/s.Distance) ));
			} else if (plottype == PlotType.Year) {
				var groups = fuels.GroupBy (s => s.Date.Year);
				points.AddRange (groups.Select (s => new KeyValuePair<DateTime,double>(new DateTime(s.Key,1,1),s.Sum (ss => ss.Cost)/s.Sum (ss => ss.Distance)) ));
			} else if (plottype == PlotType.Month) {
				var groups = fuels.GroupBy (s =>new {s.Date.Year,s.Date.Month});
				points.AddRange (groups.Select (s => new KeyValuePair<DateTime,double>(new DateTime(s.Key.Year,s.Key.Month,1),s.Sum (ss => ss.Cost)/s.Sum (ss => ss.Distance)) ));
			}
				
			return CreatePlotModel(points,"Fuel Cost ("+currencyunit+"/"+distanceunit+")",fuels.Sum (ss => ss.Cost)/fuels.Sum (ss => ss.Distance));
		}



		PlotModel DisGraph()
		{
			List<KeyValuePair<DateTime,double>> points = new List<KeyValuePair<DateTime, double>> ();
			List<Fuel> fuels = MainActivity.logbookObject.GetCurrentFuelData ().OrderBy (s => s.Odometer).ToList ();
			if (fuels.Count == 0) {
				return new PlotModel ();
			}


			if (plottype == PlotType.Day) {
				points.AddRange (fuels.Select (s => new KeyValuePair<DateTime,double>(s.Date,s.Distance) ));
			} else if (plottype == PlotType.Year) {
				var groups = fuels.GroupBy (s => s.Date.Year);
				// Mean distance per entry within the period: 450 and 350 in one month plot as 400.
				points.AddRange (groups.Select (s => new KeyValuePair<DateTime,double>(new DateTime(s.Key,1,1),s.Sum (ss => ss.Distance)/s.Count()) ));
			} else if (plottype == PlotType.Month) {
				var groups = fuels.GroupBy (s =>new {s.Date.Year,s.Date.Month});
				points.AddRange (groups.Select (s => new KeyValuePair<DateTime,double>(new DateTime(s.Key.Year,s.Key.Month,1),s.Sum (ss => ss.Distance)/s.Count()) ));
			}

			return CreatePlotModel(points,"Distance Per tank ("+distanceunit+")",fuels.Sum (ss => ss.Distance)/fuels.Count);
		}


		PlotModel DisPerDayGraph()
		{
			List<KeyValuePair<DateTime,double>> points = new List<KeyValuePair<DateTime, double>> ();
			List<Fuel> fuels = MainActivity.logbookObject.GetCurrentFuelData ().OrderBy (s => s.Odometer).ToList ();
			if (fuels.Count == 0) {
				return new PlotModel ();
			}
			// Overall rate is odometer span divided by elapsed days, with hours/24 so partial days
			// count: 3000 over 60 days gives 50. With a single entry this is 0/0.
			double avg = (fuels.Last ().Odometer - fuels.First ().Odometer)/(((fuels.Last ().Date - fuels.First ().Date).TotalHours)/24);
			if (plottype == PlotType.Day) {
				// Starts at the second entry because each value needs the entry before it; the
				// value is placed at the later entry's date.
				for (int i = 1; i < fuels.Count; i++) {
					points.Add (new KeyValuePair<DateTime, double> (fuels [i].Date, (fuels [i].Odometer - fuels [i - 1].Odometer) / (((fuels [i].Date - fuels [i - 1].Date).TotalHours) / 24)));	
				}
				// A single fuel entry yields no pairs, so one zero point at its date keeps the
				// chart from being empty.
				if (points.Count == 0) {
					points.Add (new KeyValuePair<DateTime, double> (fuels [0].Date, 0));	
				}
				
			} else if (plottype == PlotType.Year) {
				var groups = fuels.GroupBy (s => s.Date.Year);
				// Each period uses only its own entries, lowest to highest odometer within it, so
				// the distance between the last entry of one period and the first of the next is
				// not counted; a one-entry period gives 0/0.
				points.AddRange (groups.Select (s => new KeyValuePair<DateTime,double>(new DateTime(s.Key,1,1),(s.Last().Odometer - s.First().Odometer)/(((s.Last().Date-s.First().Date).TotalHours)/24) )));
			} else if (plottype == PlotType.Month) {
				var groups = fuels.GroupBy (s =>new {s.Date.Year,s.Date.Month});
				points.AddRange (groups.Select (s => new KeyValuePair<DateTime,double>(new DateTime(s.Key.Year,s.Key.Month,1),(s.Last().Odometer - s.First().Odometer)/(((s.Last().Date-s.First().Date).TotalHours)/24) )));
			}



			return CreatePlotModel(points,"Distance Per day ("+distanceunit+")",avg);
		}

		PlotModel QuaGraph()
		{
			List<KeyValuePair<DateTime,double>> points = new List<KeyValuePair<DateTime, double>> ();
			List<Fuel> fuels = MainActivity.logbookObject.GetCurrentFuelData ().OrderBy (s => s.Odometer).ToList ();
			if (fuels.Count == 0) {
				return new PlotModel ();
			}


			if (plottype == PlotType.Day) {
				points.AddRange (fuels.Select (s => new KeyValuePair<DateTime,double>(s.Date,s.Quantity) ));
			} else if (plottype == PlotType.Year) {
				var groups = fuels.GroupBy (s => s.Date.Year);
				// Mean quantity per entry in the period, matching the per-tank average used for
				// the dashed line.
				points.AddRange (groups.Select (s => new KeyValuePair<DateTime,double>(new DateTime(s.Key,1,1),s.Sum (ss => ss.Quantity)/s.Count()) ));
			} else if (plottype == PlotType.Month) {
				var groups = fuels.GroupBy (s =>new {s.Date.Year,s.Date.Month});
				points.AddRange (groups.Select (s => new KeyValuePair<DateTime,double>(new DateTime(s.Key.Year,s.Key.Month,1),s.Sum (ss => ss.Quantity)/s.Count()) ));
			}
				
			return CreatePlotModel(points,"Quantity Per tank ("+quantityunit+")",fuels.Sum (ss => ss.Quantity)/fuels.Count);
		}


		PlotModel JourneyDistance()
		{
			List<KeyValuePair<DateTime,double>> points = new List<KeyValuePair<DateTime, double>> ();
			// Journeys are ordered by date since, unlike fuel entries, no odometer ordering is
			// used here.
			List<Journey> journeys = MainActivity.logbookObject.GetCurrentJourneyData ().OrderBy (s => s.Date).ToList ();
			if (journeys.Count == 0) {
				return new PlotModel ();
			}


			if (plottype == PlotType.Day) {
				points.AddRange (journeys.Select (s => new KeyValuePair<DateTime,double>(s.Date,s.Distance) ));
			} else if (plottype == PlotType.Year) {
				var groups = journeys.GroupBy (s => s.Date.Year);
				// Grouped journey values are totals for the period, while the average line is the
				// mean per single journey.
				points.AddRange (groups.Select (s => new KeyValuePair<DateTime,double>(new DateTime(s.Key,1,1),s.Sum (ss => ss.Distance)) ));
			} else if (plottype == PlotType.Month) {
				var groups = journeys.GroupBy (s =>new {s.Date.Year,s.Date.Month});
				points.AddRange (groups.Select (s => new KeyValuePair<DateTime,double>(new DateTime(s.Key.Year,s.Key.Month,1),s.Sum (ss => ss.Distance)) ));
			}


			return CreatePlotModel(points,"Journey Distance ("+distanceunit+")",journeys.Average (ss => ss.Distance));
		}

		PlotModel ExpenseCosts()
		{
			List<KeyValuePair<DateTime,double>> points = new List<KeyValuePair<DateTime, double>> ();
			List<Expense> expenses = MainActivity.logbookObject.GetCurrentExpenseData ().OrderBy (s => s.Date).ToList ();
			if (expenses.Count == 0) {
				return new PlotModel ();
			}


			if (plottype == PlotType.Day) {
				points.AddRange (expenses.Select (s => new KeyValuePair<DateTime,double>(s.Date,s.Cost) ));
			} else if (plottype == PlotType.Year) {
				var groups = expenses.GroupBy (s => s.Date.Year);
				// Expenses are also summed per period, so grouped points can sit far above the
				// per-expense average line.
				points.AddRange (groups.Select (s => new KeyValuePair<DateTime,double>(new DateTime(s.Key,1,1),s.Sum (ss => ss.Cost)) ));
			} else if (plottype == PlotType.Month) {
				var groups = expenses.GroupBy (s =>new {s.Date.Year,s.Date.Month});
				points.AddRange (groups.Select (s => new KeyValuePair<DateTime,double>(new DateTime(s.Key.Year,s.Key.Month,1),s.Sum (ss => ss.Cost)) ));
			}


			return CreatePlotModel(points,"Expense Cost ("+currencyunit+")",expenses.Average (ss => ss.Cost));
		}




		PlotModel ExpensesPie()
		{
			// One slice per expense type holding its summed cost; with no expenses the pie is
			// built with no slices.
			List<KeyValuePair<string,double>> points = MainActivity.logbookObject.GetCurrentExpenseData ().GroupBy (s => s.Type).Select (s => new KeyValuePair<string,double> (s.Key,s.Sum (k=>k.Cost))).ToList ();

			return CreatePlotModelPie(points,"Expenses");
		}

		PlotModel CreatePlotModelPie(List<KeyValuePair<string,double>> points,string title)
		{
			var model = new PlotModel {Title = title, TitleColor = OxyColors.White};


			// In OutsideLabelFormat, {0} is the slice value and {2} its percentage, prefixed with
			// the currency unit.
			var pieseries = new PieSeries {StrokeThickness = 2.0, InsideLabelPosition = 0.8, AngleSpan = 360, StartAngle = 0,
			TextColor = OxyColors.White, OutsideLabelFormat = currencyunit+"{0:#,0.###} ({2:0.##}%)"};

			foreach (var p in points) {
				pieseries.Slices.Add (new PieSlice (p.Key,p.Value) { IsExploded = true});
			}

			model.Series.Add (pieseries);

			return model;
		}

		//plot drawing
		PlotModel CreatePlotModel(List<KeyValuePair<DateTime,double>> points,string title,double average)
		{
			// Both stay 0 when no point has a finite value, which keeps the axis bounds and lines
			// below computable.
			Double max=0;
			Double min=0;

			var model = new PlotModel {Title = title, TitleColor = OxyColors.White};

			if (points.Count == 0) {

				return model;
			}

			// NaN and infinite values, such as those from zero divisors in the factories, are
			// excluded from the maximum.
			var tempp = points.Where (s => !double.IsInfinity (s.Value) && !(double.IsNaN (s.Value)));
			if (tempp.Count () > 0) {
				max = points.Where (s =>!double.IsInfinity(s.Value) && !double.IsNaN(s.Value)).Max (s => s.Value);			
			}

			// The minimum additionally skips values exactly equal to -1, which still count toward
			// the maximum.
			var temptempp = points.Where (s => s.Value != -1 && !double.IsInfinity (s.Value) && !double.IsNaN (s.Value));
			if (temptempp.Count () > 0) {
				min = points.Where (s => s.Value != -1 && !double.IsInfinity (s.Value) && !double.IsNaN (s.Value)).Min (s => s.Value);
			}


			// Two seconds on each side give the horizontal lines two distinct x values even when
			// there is only one point.
			DateTime maxDate = points.Max (s => s.Key).AddSeconds (2);
			DateTime minDate = points.Min (s => s.Key).AddSeconds (-2);

			// The y axis is padded by a tenth of the range on each side: min 5 and max 7 give 4.8
			// to 7.2. The added 0.00001 keeps Maximum above Minimum when diff is 0.
			var diff = max - min;

			model.Axes.Add (new DateTimeAxis {
				Position = AxisPosition.Bottom,
				TextColor = OxyColors.White,
				IsPanEnabled = false, IsZoomEnabled = false,
				MinimumPadding = 0.08, MaximumPadding = 0.08
				
			});	



			// Axes[0] is the DateTimeAxis just added; labels and tick interval follow the current
			// grouping.
			if (plottype == PlotType.Year) {
				((DateTimeAxis)model.Axes [0]).IntervalType = DateTimeIntervalType.Years;
				((DateTimeAxis)model.Axes [0]).StringFormat = "yyyy";
			} else if (plottype == PlotType.Month) {
				((DateTimeAxis)model.Axes [0]).IntervalType = DateTimeIntervalType.Months;
				((DateTimeAxis)model.Axes [0]).StringFormat = "yyyy-MM";
			} else if (plottype == PlotType.Day) {
				((DateTimeAxis)model.Axes [0]).IntervalType = DateTimeIntervalType.Days;
				((DateTimeAxis)model.Axes [0]).StringFormat = "yyyy-MM-dd";
			}

			model.Axes.Add (new LinearAxis {
				Position = AxisPosition.Left,
				Maximum = max + (diff / 10) + 0.00001,
				Minimum = min - (diff / 10) - 0.00001,
				TextColor = OxyColors.White,
				IsPanEnabled = false, IsZoomEnabled = false,
				StringFormat = "#,0.00"
			});


			// Main data line through every point in list order, which is chronological for all
			// callers here.
			var series1 = new LineSeries {
				MarkerType = MarkerType.Circle,
				MarkerSize = 5,
				MarkerStroke = OxyColors.LightBlue,
				MarkerFill = OxyColors.LightBlue,
				Color = OxyColors.LightBlue
			};


			for (int j = 0; j < points.Count; j++) {

				series1.Points.Add(new DataPoint(DateTimeAxis.ToDouble(points[j].Key), points[j].Value));
			}
			model.Series.Add (series1);

			var series2 = new LineSeries{
				MarkerType=MarkerType.Circle,
				MarkerFill = OxyColors.DarkSalmon,LineStyle=LineStyle.None,
				MarkerSize=7
			};
			var series3 = new LineSeries {

				Dashes =new double[]{1,2,3},
				BrokenLineStyle=LineStyle.Dash,
				BrokenLineColor=OxyColors.DarkSalmon,
				TextColor=OxyColors.DarkSalmon,
				Color=OxyColors.DarkSalmon,
				LabelFormatString="{1:#,0.00}"
			};

			// Points within 0.01 of max or min get a highlight marker, so several equal extremes
			// can all be marked.
			var tol = 0.01;

			Func<KeyValuePair<DateTime,double>,bool> bigList = s => Math.Abs (s.Value - max) < tol;
			foreach (var bi in points.Where(bigList))
				series2.Points.Add (new DataPoint(DateTimeAxis.ToDouble(bi.Key),bi.Value));
			// Dashed horizontal line at the maximum across the padded date range;
			// LabelFormatString {1} labels it with its y value.
			series3.Points.Add (new DataPoint(DateTimeAxis.ToDouble (minDate),max)); 
			series3.Points.Add (new DataPoint(DateTimeAxis.ToDouble (maxDate),max));
			model.Series.Add (series2);
			model.Series.Add (series3);

			var series4 = new LineSeries{
				MarkerType=MarkerType.Circle,
				MarkerFill = OxyColors.Yellow,LineStyle=LineStyle.None,
				MarkerSize=7
				
			};
			var series5 = new LineSeries {
				Dashes =new double[]{1,2,3},
				BrokenLineStyle=LineStyle.Dash,
				BrokenLineColor=OxyColors.Yellow,
				Color=OxyColors.Yellow,
				TextColor=OxyColors.Yellow,
				LabelFormatString="{1:#,0.00}"
			};
			Func<KeyValuePair<DateTime,double>,bool> smallList = s =>  Math.Abs (s.Value - min) < tol;
			foreach (var bi in points.Where(smallList))
				series4.Points.Add (new DataPoint(DateTimeAxis.ToDouble (bi.Key),bi.Value));
			// Same horizontal treatment for the minimum, in yellow.
			series5.Points.Add (new DataPoint(DateTimeAxis.ToDouble (minDate),min)); 
			series5.Points.Add (new DataPoint(DateTimeAxis.ToDouble (maxDate),min));
			model.Series.Add (series4);
			model.Series.Add (series5);

			var series6 = new LineSeries {
				Dashes =new double[]{1,2,3},
				BrokenLineStyle=LineStyle.Dash,
				BrokenLineColor=OxyColors.LightGray,
				Color=OxyColors.LightGray,
				TextColor=OxyColors.LightGray,
				LabelFormatString="{1:#,0.00}"
			};
			// The average comes from the caller and is not recomputed from the plotted points, so
			// it can differ from their mean.
			series6.Points.Add (new DataPoint(DateTimeAxis.ToDouble (minDate),average)); 
			series6.Points.Add (new DataPoint(DateTimeAxis.ToDouble (maxDate),average));
			model.Series.Add (series6);
			model.Padding = new OxyThickness (10);

			return model;
		}



	}
}
