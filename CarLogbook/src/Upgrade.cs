/*
 * Screen for buying one in-app product, with buttons to upgrade, restore a past purchase, or
 * close. OnCreate wires the buttons and starts a background thread that looks up the product's
 * localized price and, on the UI thread, adds it to the upgrade button's text. Each billing action
 * takes the plugin's shared Current instance, connects, does its work, and disconnects in a
 * finally block, including after early returns. Restore and upgrade both count an existing
 * purchase of the product id as owned, call MainActivity.MakePro and close the screen. Failures
 * show an alert dialog, and caught exceptions are logged through RLog.
 */
using System;
using Android.App;
using System.Threading.Tasks;
using System.Linq;
using static Plugin.InAppBilling.CrossInAppBilling;
using Android.Widget;
using Android.Graphics;

namespace CarLogbook
{
    [Activity(Label = "Upgrade")]
    public class Upgrade : Activity
    {
        /// <summary>
        /// Product id used for the price lookup, for matching existing purchases and for the
        /// purchase request.
        /// </summary>
        const string productid = "carlogbookpro";
        private Button cUpgrade;
        private Button cLater;
        private Button cRestore;

        protected override void OnCreate(Android.OS.Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView (Resource.Layout.upgrade);

            cUpgrade = FindViewById <Button>(Resource.Id.Upgrade);
            cLater = FindViewById<Button>(Resource.Id.Later);
            cRestore = FindViewById<Button>(Resource.Id.Restore);

            cUpgrade.Click += (a, b) => DoUpgrade();
            cRestore.Click += (a, b) => Restore();
            cLater.Click += (a, b) => { Finish(); };

            // Multiply scales each colour channel by 60/255, so every button's default background
            // is darkened to the same dark gray.
            cUpgrade.Background.SetColorFilter(Color.Argb(255, 60,60,60), PorterDuff.Mode.Multiply);
            cRestore.Background.SetColorFilter(Color.Argb(255, 60, 60,60), PorterDuff.Mode.Multiply);
            cLater.Background.SetColorFilter(Color.Argb(255, 60, 60, 60), PorterDuff.Mode.Multiply);

            // The price lookup starts off the UI thread so that OnCreate returns without waiting
            // for the store.
            var t = new System.Threading.Thread(UpdatePrice);
            t.Start();
        }

        /// <summary>
        /// When GetPrice returns null, the button keeps the text from the layout.
        /// </summary>
        public async void UpdatePrice()
        {
            var price = await GetPrice();
            // Widgets may only be changed on the UI thread, and the continuation after the await
            // may not run there.
            RunOnUiThread(() =>
            {
                if (price != null)
                {
                    cUpgrade.Text = "Upgrade " + price;
                }
            });
        }

        /// <summary>
        /// Connects, checks owned in-app purchases for the product id, and unlocks pro if one is
        /// found. Otherwise it tells the user that nothing was found.
        /// </summary>
        async public void Restore()
        {
            var billing = Current;
            try
            {
                var connected = await billing.ConnectAsync();

                if (!connected)
                {
                    //Couldnt connect
                    var alert = new AlertDialog.Builder(this);
                    alert.SetTitle("Error");
                    alert.SetMessage("Could not connect to Play Store. Please try again later.");
                    alert.Show();
                    return;
                }

                //Check existing purchases
                var purchases = await billing.GetPurchasesAsync(Plugin.InAppBilling.Abstractions.ItemType.InAppPurchase);
                if (purchases!= null)
                {
                    // A count above zero means at least one owned purchase matches the product id.
                    if (purchases.Count(s => s.ProductId == productid)>0)
                    {
                        MainActivity.MakePro();
                        Finish();
                        return;
                    }
                }

                var alert2 = new AlertDialog.Builder(this);
                alert2.SetTitle("Restore Purchases");
                alert2.SetMessage("No purchases found to restore.");
                alert2.Show();

            }
            catch (Exception ex)
            {
                var alert = new AlertDialog.Builder(this);
                alert.SetTitle("Error");
                alert.SetMessage("An Error Occured in restoring purchases. Are you connected to the internet? Please try again later.");
                alert.Show();
                RLog.Log(ex.Message);
            }
            finally
            {
                // This runs on every path, including the early returns and the catch, so the
                // connection is always released.
                await billing.DisconnectAsync();
            }
        }

        /// <summary>
        /// Returns the first product's localized price. It returns null if the connection fails, no
        /// product info comes back, or an exception occurs, and the exception is only logged.
        /// </summary>
        private async Task<string> GetPrice()
        {

            string price = null;
            //Get the billing plugin
            var billing = Current;
            try
            {
                //connect
                var connected = await billing.ConnectAsync();
                if (connected)
                {
                    //Get the purchase info for a specific item 
                    var items = await billing.GetProductInfoAsync(Plugin.InAppBilling.Abstractions.ItemType.InAppPurchase, productid);

                    // The null and empty checks guard FirstOrDefault, so result is never null when
                    // its price is read.
                    if (items!=null&&items.Count() > 0)
                    {
                        var result = items.FirstOrDefault();
                        price = result.LocalizedPrice;
                    }
                }
            }
            catch (Exception ex)
            {
                RLog.Log("Couldnt get price: "+ex.Message);
            }
            finally
            {
                //Disconnect
                await billing.DisconnectAsync();
            }
            return price;
        }

        /// <summary>
        /// Checks existing purchases before buying, so a user who already owns the product is
        /// unlocked without being asked to pay again.
        /// </summary>
        async private void DoUpgrade()
        {
            //Get the billing plugin
            var billing = Current;
            try
            {
                //connect
                var connected = await billing.ConnectAsync();

                if (!connected)
                {
                    //Couldnt connect
                    var alert = new AlertDialog.Builder(this);
                    alert.SetTitle("Error");
                    alert.SetMessage("Could not connect to Play Store. Please try again later.");
                    alert.Show();
                    return;
                }

                //check existing
                var purchases = await billing.GetPurchasesAsync(Plugin.InAppBilling.Abstractions.ItemType.InAppPurchase);

                if (purchases != null)
                {
                    if (purchases.Count(s => s.ProductId == productid) > 0)
                    {
                        //Already purchased
                        MainActivity.MakePro();
                        Finish();
                        return;
                    }
                }
                //Try to purchase item
                var purchase = await billing.PurchaseAsync(productid, Plugin.InAppBilling.Abstractions.ItemType.InAppPurchase, "apppayload");

                //Possibility that a null came through.
                if (purchase == null)
                {
                    // The plugin can return null instead of throwing, so that case gets its own
                    // message.
                    var alert = new AlertDialog.Builder(this);
                    alert.SetTitle("Error");
                    alert.SetMessage("Item could not be purchased at this time. Please try again later.");
                    alert.Show();
                    return;
                }
                else
                {
                    var id = purchase.Id;
                    var token = purchase.PurchaseToken;
                    var state = purchase.State;
                    // Any non-null purchase result is treated as success: pro is unlocked and the
                    // screen closes.
                    MainActivity.MakePro();
                    Finish();
                    return;
                }

            }
            catch (Exception ex)
            {
                var alert = new AlertDialog.Builder(this);
                alert.SetTitle("Error");
                alert.SetMessage("An Error Occured in billing. Are you connected to the internet? Please try again later.");
                alert.Show();
                RLog.Log(ex.Message);
            }
            finally
            {
                //Disconnect
                await billing.DisconnectAsync();
            }

            return;

        }

        protected override void OnActivityResult(int requestCode, Android.App.Result resultCode, Android.Content.Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // Passes every activity result to the billing plugin's handler as well as to the base
            // class.
            Plugin.InAppBilling.InAppBillingImplementation.HandleActivityResult(requestCode, resultCode, data);
        }
    }
}
