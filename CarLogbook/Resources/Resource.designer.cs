// Auto-generated resource ids, as aapt would write them.
namespace CarLogbook
{
    public partial class Resource
    {
        public partial class Drawable
        {
            public const int Icon = 0x7f080000;
        }
        public partial class Id
        {
            public const int ImageButtonSave = 0x7f0a0000;
            public const int Later = 0x7f0a0001;
            public const int Restore = 0x7f0a0002;
            public const int Upgrade = 0x7f0a0003;
            public const int autoCompleteTextViewLocation = 0x7f0a0004;
            public const int autoCompleteTextViewType = 0x7f0a0005;
            public const int back = 0x7f0a0006;
            public const int buttonCar = 0x7f0a0007;
            public const int buttonContact = 0x7f0a0008;
            public const int buttonDate = 0x7f0a0009;
            public const int buttonDateFilter = 0x7f0a000a;
            public const int buttonDateReminder = 0x7f0a000b;
            public const int buttonDeleteSingleRecord = 0x7f0a000c;
            public const int buttonEmail = 0x7f0a000d;
            public const int buttonExpenses = 0x7f0a000e;
            public const int buttonExport = 0x7f0a000f;
            public const int buttonExportExpense = 0x7f0a0010;
            public const int buttonExportFuel = 0x7f0a0011;
            public const int buttonExportJourney = 0x7f0a0012;
            public const int buttonFuel = 0x7f0a0013;
            public const int buttonImport = 0x7f0a0014;
            public const int buttonJourneys = 0x7f0a0015;
            public const int buttonSendLog = 0x7f0a0016;
            public const int buttonUpgrade = 0x7f0a0017;
            public const int cCheckBoxAllDates = 0x7f0a0018;
            public const int cCheckBoxDates = 0x7f0a0019;
            public const int checkBoxFull = 0x7f0a001a;
            public const int checkBoxPrivate = 0x7f0a001b;
            public const int day = 0x7f0a001c;
            public const int deletecar = 0x7f0a001d;
            public const int ecenginet = 0x7f0a001e;
            public const int ecmaket = 0x7f0a001f;
            public const int ecmodelt = 0x7f0a0020;
            public const int ecnamet = 0x7f0a0021;
            public const int ecothert = 0x7f0a0022;
            public const int ecplatest = 0x7f0a0023;
            public const int ecvint = 0x7f0a0024;
            public const int ecyeart = 0x7f0a0025;
            public const int editTextCost = 0x7f0a0026;
            public const int editTextDetails = 0x7f0a0027;
            public const int editTextDistance = 0x7f0a0028;
            public const int editTextOdometer = 0x7f0a0029;
            public const int editTextOdometerReminder = 0x7f0a002a;
            public const int editTextQuantity = 0x7f0a002b;
            public const int editjourneyBusiness = 0x7f0a002c;
            public const int editjourneyButtonEnd = 0x7f0a002d;
            public const int editjourneyButtonStart = 0x7f0a002e;
            public const int editjourneyClaimRate = 0x7f0a002f;
            public const int editjourneyClaimTotal = 0x7f0a0030;
            public const int editjourneyCosts = 0x7f0a0031;
            public const int editjourneyDeleteButton = 0x7f0a0032;
            public const int editjourneyDeparture = 0x7f0a0033;
            public const int editjourneyDestination = 0x7f0a0034;
            public const int editjourneyDetails = 0x7f0a0035;
            public const int editjourneyDistance = 0x7f0a0036;
            public const int editjourneyOdoEnd = 0x7f0a0037;
            public const int editjourneyOdoStart = 0x7f0a0038;
            public const int editjourneySaveButton = 0x7f0a0039;
            public const int editjourneyType = 0x7f0a003a;
            public const int graph = 0x7f0a003b;
            public const int imageButtonAdd = 0x7f0a003c;
            public const int imageButtonDelete = 0x7f0a003d;
            public const int imageButtonGraphs = 0x7f0a003e;
            public const int imageButtonLeft = 0x7f0a003f;
            public const int imageButtonSettings = 0x7f0a0040;
            public const int labelConsumptionUnit = 0x7f0a0041;
            public const int labelDistanceUnit = 0x7f0a0042;
            public const int labelDistanceUnit2 = 0x7f0a0043;
            public const int labelExpenseCost = 0x7f0a0044;
            public const int labelQuantityUnit = 0x7f0a0045;
            public const int labelRentalCost = 0x7f0a0046;
            public const int labelTripClaimAmount = 0x7f0a0047;
            public const int labelTripDistanceUnit = 0x7f0a0048;
            public const int labelVersion = 0x7f0a0049;
            public const int layoutImportExport = 0x7f0a004a;
            public const int layoutLabelImportExport = 0x7f0a004b;
            public const int linearLayoutMainHolder = 0x7f0a004c;
            public const int linearLayoutTop = 0x7f0a004d;
            public const int listViewExpense = 0x7f0a004e;
            public const int listViewFuel = 0x7f0a004f;
            public const int listViewJourneys = 0x7f0a0050;
            public const int listViewMyCars = 0x7f0a0051;
            public const int month = 0x7f0a0052;
            public const int my_toolbar = 0x7f0a0053;
            public const int neverrate = 0x7f0a0054;
            public const int next = 0x7f0a0055;
            public const int prev = 0x7f0a0056;
            public const int radioButtonAll = 0x7f0a0057;
            public const int radioButtonPrivate = 0x7f0a0058;
            public const int radioButtonWork = 0x7f0a0059;
            public const int radioCons1 = 0x7f0a005a;
            public const int radioCons2 = 0x7f0a005b;
            public const int radioGal = 0x7f0a005c;
            public const int radioGroupTrips = 0x7f0a005d;
            public const int radioKm = 0x7f0a005e;
            public const int radioLt = 0x7f0a005f;
            public const int radioMi = 0x7f0a0060;
            public const int ratenow = 0x7f0a0061;
            public const int remindlater = 0x7f0a0062;
            public const int save_settings = 0x7f0a0063;
            public const int savecar = 0x7f0a0064;
            public const int tCode = 0x7f0a0065;
            public const int tId = 0x7f0a0066;
            public const int textCurrencySymbol = 0x7f0a0067;
            public const int textExportDates = 0x7f0a0068;
            public const int textView3 = 0x7f0a0069;
            public const int textViewAvgConsumption = 0x7f0a006a;
            public const int textViewAvgCost = 0x7f0a006b;
            public const int textViewAvgDistPerCost = 0x7f0a006c;
            public const int textViewAvgDistance = 0x7f0a006d;
            public const int textViewAvgPricePerQty = 0x7f0a006e;
            public const int textViewAvgQuantity = 0x7f0a006f;
            public const int textViewCostMinMaxUnit = 0x7f0a0070;
            public const int textViewDistanceMinMaxUnit = 0x7f0a0071;
            public const int textViewExpenseLastDays = 0x7f0a0072;
            public const int textViewFilteredOut = 0x7f0a0073;
            public const int textViewLastConsumption = 0x7f0a0074;
            public const int textViewLastCost = 0x7f0a0075;
            public const int textViewLastDistPerCost = 0x7f0a0076;
            public const int textViewLastDistance = 0x7f0a0077;
            public const int textViewLastPricePerQty = 0x7f0a0078;
            public const int textViewLastQuantity = 0x7f0a0079;
            public const int textViewListRecord = 0x7f0a007a;
            public const int textViewListRecord2 = 0x7f0a007b;
            public const int textViewListRecordBottom = 0x7f0a007c;
            public const int textViewListRecordTop = 0x7f0a007d;
            public const int textViewMaxConsumption = 0x7f0a007e;
            public const int textViewMaxCost = 0x7f0a007f;
            public const int textViewMaxDistPerCost = 0x7f0a0080;
            public const int textViewMaxDistance = 0x7f0a0081;
            public const int textViewMaxOdometer2 = 0x7f0a0082;
            public const int textViewMaxPricePerQty = 0x7f0a0083;
            public const int textViewMaxQuantity = 0x7f0a0084;
            public const int textViewMinConsumption = 0x7f0a0085;
            public const int textViewMinCost = 0x7f0a0086;
            public const int textViewMinDistPerCost = 0x7f0a0087;
            public const int textViewMinDistance = 0x7f0a0088;
            public const int textViewMinPricePerQty = 0x7f0a0089;
            public const int textViewMinQuantity = 0x7f0a008a;
            public const int textViewNoOfExpenses = 0x7f0a008b;
            public const int textViewNoOfRecords = 0x7f0a008c;
            public const int textViewNoOfTrips = 0x7f0a008d;
            public const int textViewPriceDistanceUnit = 0x7f0a008e;
            public const int textViewPriceUnit = 0x7f0a008f;
            public const int textViewQuantityMinMaxUnit = 0x7f0a0090;
            public const int textViewTotalAmount = 0x7f0a0091;
            public const int textViewTotalCostExpenses = 0x7f0a0092;
            public const int textViewTotalCostTrips = 0x7f0a0093;
            public const int textViewTotalDistance = 0x7f0a0094;
            public const int textViewTotalQuantity = 0x7f0a0095;
            public const int textViewTripClaimAmount = 0x7f0a0096;
            public const int textViewTripDistance = 0x7f0a0097;
            public const int toggleButtonDateOnOff = 0x7f0a0098;
            public const int upgrade_pro = 0x7f0a0099;
            public const int year = 0x7f0a009a;
        }
        public partial class Layout
        {
            public const int AskForRating = 0x7f0c0000;
            public const int CarListView = 0x7f0c0001;
            public const int CarRecordView = 0x7f0c0002;
            public const int EditCar = 0x7f0c0003;
            public const int EditExpense = 0x7f0c0004;
            public const int EditFuel = 0x7f0c0005;
            public const int Expense = 0x7f0c0006;
            public const int ExpenseRecordView2 = 0x7f0c0007;
            public const int Fuel = 0x7f0c0008;
            public const int Journey = 0x7f0c0009;
            public const int LoadingProgressBar = 0x7f0c000a;
            public const int Main = 0x7f0c000b;
            public const int dialog_export = 0x7f0c000c;
            public const int editjourney = 0x7f0c000d;
            public const int graph = 0x7f0c000e;
            public const int list_item = 0x7f0c000f;
            public const int settings = 0x7f0c0010;
            public const int support_simple_spinner_dropdown_item = 0x7f0c0011;
            public const int upgrade = 0x7f0c0012;
        }
        public partial class Menu
        {
            public const int settings_view_menu = 0x7f0d0000;
        }
    }
}
