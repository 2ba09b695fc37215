/*
 * Serves as the landing page for a user who has been proven: it shows the tool and the user, and
 * offers unlocking the account, changing the password or logging out. Unlocking posts to the web
 * service's unlock endpoint with the tool login, the tool and the app's own service login and
 * password from Global, then shows the outcome on UnlockPage. Changing the password and logging
 * out only push ChangePasswordPage or a fresh MainPage modally. Login, name and tool are kept in
 * fields so each action can pass them on.
 */
using System;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using epass.svc;

namespace epass
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IndexPage : ContentPage
    {
        private string toolString = "";
        private string login;
        private string userName;

        /// <summary>
        /// The page a proven user lands on. A null login or name (resuming on this page) is taken
        /// from BackgroundObject.user.
        /// </summary>
        public IndexPage (string toolItem, string login, string userName)
        {
            InitializeComponent ();
            Global.page = "index";
            NavigationPage.SetHasBackButton(this, false);
            NavigationPage.SetHasNavigationBar(this, false);

            toolString = toolItem;
            // When either argument is null, BackgroundObject.user must be set at that point, since
            // its Login or Name is read.
            this.login = login ?? BackgroundObject.user.Login;
            this.userName = userName ?? BackgroundObject.user.Name;
            toolNameIP.Text = toolString;
            // Appends to whatever text the XAML gave the label, giving for example "<prefix>Name
            // (login)".
            userNameIP.Text += this.userName + " (" + this.login + ")";
            // The logo is hidden only for the demo client on a server whose address lacks
            // "midenex"; case is ignored in both tests.
            if (Global.auxClientApple.ToLower().Equals("demo") && !Global.ipPrefix.ToLower().Contains("midenex"))
            {
                logo.IsVisible = false;
            }
        }

        /// <summary>
        /// Asks the web service to unlock the account and shows the outcome on UnlockPage.
        /// </summary>
        async void BtnUnlock_Clicked(object sender, EventArgs args)
        {
            // Disabling the button keeps a second tap from sending another request while this one
            // is out; the last line enables it again on every path.
            BtnUnlock.IsEnabled = false;
            HttpRequestMessage request = new HttpRequestMessage();
            // Every value is escaped. A null tool becomes an empty parameter, but login and the
            // Global login and password must not be null, since EscapeDataString throws on null.
            request.RequestUri = new Uri(Global.ipPrefix + "/user/unlock.jsp?toolLogin=" + Uri.EscapeDataString(login) + "&tool=" + Uri.EscapeDataString(toolString ?? "") + "&login=" + Uri.EscapeDataString(Global.ePassLogin) + "&webserviceLogin=" + Uri.EscapeDataString(Global.ePassLogin) + "&password=" + Uri.EscapeDataString(Global.ePassPassword) + "&webservicePassword=" + Uri.EscapeDataString(Global.ePassPassword));
            request.Method = HttpMethod.Post;
            request.Headers.Add("Accept", "text/plain");
            HttpClient httpClient = new HttpClient(new HttpClientHandler());
            httpClient.Timeout = TimeSpan.FromSeconds(60);
            try
            {
                HttpResponseMessage response = await httpClient.SendAsync(request);
                // Any status other than 200 gets the same retry alert as a thrown error.
                if (response.StatusCode.ToString() == System.Net.HttpStatusCode.OK.ToString())
                {
                    string result = await response.Content.ReadAsStringAsync();
                    // The reply is only searched for the text "true", so any body that contains it
                    // counts as unlocked.
                    string message = result.Contains("true") ? "La cuenta fue desbloqueada correctamente." : "ERROR: NO FUE POSIBLE DESBLOQUEAR LA CUENTA";
                    await Navigation.PushModalAsync(new UnlockPage(toolString, login, userName, message));
                }
                else
                {
                    await DisplayAlert("AVISO", "Ocurrió un error, reintente más tarde", "OK");
                }
            }
            catch (Exception)
            {
                await DisplayAlert("AVISO", "Ocurrió un error, reintente más tarde", "OK");
            }
            BtnUnlock.IsEnabled = true;
        }

        async void BtnChangePassword_Clicked(object sender, EventArgs args)
        {
            await Navigation.PushModalAsync(new ChangePasswordPage(toolString, login, userName));
        }

        protected async void ExitClicked(object sender, EventArgs args)
        {
            bool answer = false;
            // Only the wording differs by server; either dialog returns true for OK.
            if (Global.ipPrefix.Contains("midenex"))
            {
                answer = await DisplayAlert("Cerrar sesión", "¿Desea cerrar su sesión?", "OK", "cancel");
            }
            else
            {
                answer = await DisplayAlert("Mensaje", "Esta por desloguearse, ¿está seguro que desea hacerlo?", "OK", "cancel");
            }
            if (answer)
            {
                await Navigation.PushModalAsync(new MainPage());
            }
        }
    }
}
