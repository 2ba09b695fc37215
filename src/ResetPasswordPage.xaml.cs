/*
 * Shows the outcome of a password reset for one tool and lets the user continue or log out. The
 * constructor marks Global.page as "reset", hides the navigation bar and fills the labels with the
 * tool, the user's name and login, and a message. The password and ticket are shown only for a
 * usable ticket number. Continue opens IndexPage, with a fixed demo identity in demo mode or with
 * the user held in svc.BackgroundObject. Exit asks for confirmation and then opens MainPage. A
 * helper asks the server whether the user is unlocked.
 */
namespace epass
{
    using System;
    using System.Threading.Tasks;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ResetPasswordPage : ContentPage
	{
		/// <summary>
		/// Holds the tool passed to the constructor so the continue handler and the unlock query
		/// can reuse it.
		/// </summary>
		private string toolString = "";
        private string login;

        public ResetPasswordPage(
            string toolItem, 
            string login, 
            string userName, 
            string message, 
            string password, 
            string ticketNumber)
        {
            InitializeComponent();
            Global.page = "reset";
            NavigationPage.SetHasBackButton(this, false);
            NavigationPage.SetHasNavigationBar(this, false);

            // Demo mode means Global.auxClientApple equals "demo" in any case and Global.ipPrefix
            // lacks the marker. The continue handler repeats the same test.
            if (Global.auxClientApple.ToLower().Equals("demo") && !Global.ipPrefix.ToLower().Contains("midenex"))
            {
                logo.IsVisible = false;
            }

            toolString = toolItem;
            this.login = login;

            toolNameRP.Text = toolString;
            // Uses += so the label's existing text stays as a prefix. For example, userName "U"
            // and login "u1" append "U (u1)".
            userNameRP.Text += userName + " (" + login + ")";
            messageInScreen.Text = message;

            // Any ticket containing "-1" anywhere is treated as absent, such as "-1" or "A-12".
            if (ticketNumber != null && !ticketNumber.Equals("") && !ticketNumber.Contains("-1"))
            {
                ticketNumberInScreen.IsVisible = true;
                ticketNumberInScreen.Text = "Ticket: " + ticketNumber;
                passwordInScreen.Text = password;
            }
            else
            {
                ticketNumberInScreen.IsVisible = false;
                // Without a ticket the password is blanked, so it is never shown alone.
                passwordInScreen.Text = "";
                ticketNumberInScreen.Text = "";
            }
        }

        // Page OnClicks

        /// <summary>
        /// Take the user to the main menu once the events succeeded.
        /// </summary>
        private async void BtnContinueRP_Clicked(object sender, EventArgs args)
        {
            if (Global.auxClientApple.ToLower().Equals("demo") && !Global.ipPrefix.ToLower().Contains("midenex"))
            {
                Navigation.PushModalAsync(new IndexPage(toolString, "Demo", "Demo client"));
            }
            else
            {
                // Disabling the button while the page is pushed stops repeated taps from stacking
                // several IndexPages.
                BtnContinueRP.IsEnabled = false;
                await Navigation.PushModalAsync(new IndexPage(toolString, svc.BackgroundObject.user.Login, svc.BackgroundObject.user.Name));
                BtnContinueRP.IsEnabled = true;
            }
        }

        /// <summary>
        /// Posts the tool login and tool name to the server. It returns true only for a 200
        /// response whose body contains "true", and false for any other status or body.
        /// </summary>
        private async Task<bool> validateUserIsLock()
        {
            var request = new System.Net.Http.HttpRequestMessage();
            request.RequestUri = new Uri(Global.ipPrefix + "/user/isUnlock.jsp?toolLogin=" 
                + Uri.EscapeDataString(svc.BackgroundObject.user.Login ?? "") + "&tool=" + Uri.EscapeDataString(toolString ?? "") 
                + "&login=YOUR_WEBSERVICE_LOGIN&webserviceLogin=YOUR_WEBSERVICE_LOGIN&password=YOUR_WEBSERVICE_PASSWORD&webservicePassword=YOUR_WEBSERVICE_PASSWORD");
            request.Method = System.Net.Http.HttpMethod.Post;
            request.Headers.Add("Accept", "text/plain");
            var httpClient = new System.Net.Http.HttpClient(new System.Net.Http.HttpClientHandler());
            httpClient.Timeout = TimeSpan.FromSeconds(60);
            System.Net.Http.HttpResponseMessage response = await httpClient.SendAsync(request);
            // Compares the enum names as text, which matches only a 200 status.
            if (response.StatusCode.ToString().Equals(System.Net.HttpStatusCode.OK.ToString()))
            {
                var responseText = await response.Content.ReadAsStringAsync();
                if (responseText.Contains("true"))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Displays an alert and allows the user to be taken to the log in screen to be logged out.
        /// </summary>
        protected async void ExitClicked(object sender, EventArgs args)
        {
            bool logout = false;

            // The prefix only changes the alert wording; either way OK yields true and cancel
            // yields false.
            if(Global.ipPrefix.Contains("midenex"))
            {
                logout = await DisplayAlert("Cerrar sesión", "¿Desea cerrar su sesión?", "OK", "cancel");
            } 
            else
            {
                logout = await DisplayAlert("Mensaje", "Esta por desloguearse, ¿está seguro que desea hacerlo?", "OK", "cancel");
            }

            if (logout == true)
            {
                // Opening MainPage modally is how logout happens; on cancel the user stays on this
                // page.
                await Navigation.PushModalAsync(new MainPage());
            }
            return;
        }
    }
}
