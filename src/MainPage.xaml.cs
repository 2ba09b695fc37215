/*
 * Startup page that lets the user choose a tool before logging in. The constructor hides
 * navigation, disables Continue, and may hide the logo, then starts loading tools from the server.
 * Each "name" from the returned JSON array fills the picker. A single entry opens the login page
 * modally at once. Otherwise, picking a tool enables Continue, which stores the choice in
 * Global.tool and opens the login page.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json.Linq;


namespace epass
{
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Holds the chosen tool name and stays empty until the picker reports a selection.
        /// </summary>
        private string currentItem = "";
        private int heightScreen = App.screenHeight;
        private int widthScreen = App.screenWidth;
        public MainPage()
        {
            InitializeComponent();
            Global.page = "main";
            
            NavigationPage.SetHasBackButton(this, false);
            NavigationPage.SetHasNavigationBar(this, false);
            BtnContinue.IsEnabled = false;
            BtnContinue.BackgroundColor = Color.FromHex("#c4c7c7");

            // The logo is hidden only for the demo client, and only when the prefix does not
            // contain "midenex".
            if (Global.auxClientApple.ToLower().Equals("demo") == true && Global.ipPrefix.ToLower().Contains("midenex") == false)
            {
                logo.IsVisible = false;
            }
            // Not awaited, since a constructor cannot await, so the page appears while the request
            // is still running.
            getDataAsync();
        }
        private async Task getDataAsync()
        {
            var request = new HttpRequestMessage();

            request.RequestUri = new Uri(Global.ipPrefix + "/mobile/getToolList.jsp");
            request.Method = HttpMethod.Get;
            request.Headers.Add("Accept", "application/json");

            var client = new HttpClient(new HttpClientHandler());
            client.Timeout = TimeSpan.FromSeconds(60);

            HttpResponseMessage response = null;
            try
            {
                response = await client.SendAsync(request);
            }
            catch (Exception)
            {
                await DisplayAlert("AVISO", "Ocurrió un error, reintente más tarde", "OK");
            }

            // Only a 200 response passes this check, and response stays null when the send threw.
            if (response != null && response.StatusCode.ToString() == HttpStatusCode.OK.ToString())
            {
                var content = response.Content;
                var jsonString = await content.ReadAsStringAsync();


                // The body must be a top-level array of objects with a "name" key. After the loop,
                // item holds the last name, which is the only one when the count is 1.
                JArray jsonArray = JArray.Parse(jsonString);
                string item = "";
                foreach (JObject objectTool in jsonArray)
                {
                    item = objectTool.GetValue("name").ToString();
                    PickerTool.Items.Add(item);
                }

                //verify if there is only one tool and go directly to login page

                if (PickerTool.Items.Count == 1)
                {
                    await Navigation.PushModalAsync(new LoginPage(item, false));
                }
            }
            // Runs whether or not the fetch succeeded, so the grid appears even if the picker is
            // empty.
            Device.BeginInvokeOnMainThread(async () =>
            {
                PickerTool.IsEnabled = true;
                PickerTool.SelectedIndex = 0;
                gridMainPage.IsVisible = true;
            });
        }

        void ToolSelected(object sender, EventArgs e)
        {
            currentItem = PickerTool.SelectedItem.ToString();
            BtnContinue.IsEnabled = true;
            BtnContinue.BackgroundColor = Color.FromHex("3c4646");
        }
        /// <summary>
        /// Returning true consumes the device back press, so the user cannot back out of this page.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }

        /// <summary>
        /// The push is not awaited, so Continue is re-enabled right after the login page starts
        /// opening.
        /// </summary>
        void ButtonClicked(object sender, EventArgs args)
        {
            BtnContinue.IsEnabled = false;
            Global.tool = currentItem;
            Navigation.PushModalAsync(new LoginPage(currentItem, false));
            BtnContinue.IsEnabled = true;
        }
    }
}
