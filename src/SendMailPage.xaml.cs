/*
 * Lets the user ask the server to set a password and email it for the tool item passed in, then
 * moves on to the password page. Pressing send spins the activity indicator and disables the
 * button, then posts the user's login, the tool and the stored ePass credentials as escaped query
 * parameters to a path built from Global.ipPrefix. A 200 response whose body contains
 * "sendmail:true" opens SetPasswordPage with the same tool string. Any other outcome shows an
 * alert. Exit asks for confirmation before pushing MainPage.
 */
using epass.svc;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace epass
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SendMailPage : ContentPage
    {
        /// <summary>
        /// Set from the constructor argument; sent as the tool parameter and handed on to
        /// SetPasswordPage.
        /// </summary>
        String toolString="";
        public SendMailPage(String toolItem)
        {
            InitializeComponent();
            Global.page = "sendmail";
            NavigationPage.SetHasBackButton(this, false);
            NavigationPage.SetHasNavigationBar(this, false);
			toolString = toolItem;
            // The logo is hidden only when auxClientApple equals "demo", ignoring case, and the
            // lower-cased ipPrefix does not contain "midenex".
            if (Global.auxClientApple.ToLower().Equals("demo") && (!Global.ipPrefix.ToLower().Contains("midenex")))
            {
                logo.IsVisible = false;
            }

        }

        async void BtnSendMail_Clicked(object sender, EventArgs args)
        {
            try
            {
                // Exceptions from the request, such as a timeout after 60 seconds or a network
                // failure, land here, and the handler restores the indicator and button that
                // sendMailWithPassword changed.
                await  sendMailWithPassword();
            }
            catch (Exception)
            {
                await DisplayAlert("AVISO", "Ocurrió un error, reintente más tarde", "OK");
                actInd.IsRunning = false;
                BtnSendMail.IsEnabled = true;
            }
        }
        public async Task sendMailWithPassword() {
			actInd.IsRunning = true;
			BtnSendMail.IsEnabled = false;

            HttpRequestMessage request = new HttpRequestMessage();
            // Each value goes through Uri.EscapeDataString, so characters such as & or = in a
            // login cannot split the query string.
            request.RequestUri = new Uri(Global.ipPrefix + "/setPasswordAndSendEmail/index.jsp?toolLogin=" + Uri.EscapeDataString(BackgroundObject.user.Login) + "&tool=" + Uri.EscapeDataString(toolString) + "&login=" + Uri.EscapeDataString(Global.ePassLogin) + "&webserviceLogin=" + Uri.EscapeDataString(Global.ePassLogin) + "&password="+ Uri.EscapeDataString(Global.ePassPassword) + "&webservicePassword="+ Uri.EscapeDataString(Global.ePassPassword));
            request.Method = HttpMethod.Post;
            request.Headers.Add("Accept", "text/plain");
            HttpClient httpClient = new HttpClient(new HttpClientHandler());
            httpClient.Timeout = TimeSpan.FromSeconds(60);
            HttpResponseMessage response = await httpClient.SendAsync(request);
            // Comparing the enum names means only exactly 200 OK passes; other 2xx codes take the
            // error branch.
            if (response.StatusCode.ToString() == System.Net.HttpStatusCode.OK.ToString())
            {
                var content = response.Content;
                string result = await content.ReadAsStringAsync();
                // Any body that contains the substring counts as success.
                if (result.Contains("sendmail:true"))
                {
                    await Navigation.PushModalAsync(new SetPasswordPage(toolString));
                    actInd.IsRunning = false;
                    BtnSendMail.IsEnabled = true;
                }
                else
                {
                    await DisplayAlert("AVISO", "Ocurrió un error, reintente más tarde.", "OK");
                    actInd.IsRunning = false;
                    BtnSendMail.IsEnabled = true;
                }
            }
            else {
                await DisplayAlert("AVISO", "Ocurrió un error, reintente más tarde", "OK");
                actInd.IsRunning = false;
                BtnSendMail.IsEnabled = true;
            }

		}

		protected async void ExitClicked(object sender, EventArgs args)
		{
			bool isOk=false;
			// Unlike the check in the constructor, this Contains is case-sensitive.
			if (Global.ipPrefix.Contains("midenex"))
			{
				isOk = await DisplayAlert("Cerrar sesión", "¿Desea cerrar su sesión?", "OK", "cancel");
			}
			else {
				isOk = await DisplayAlert("Mensaje", "Esta por desloguearse, ¿está seguro que desea hacerlo?", "OK", "cancel");
			}


			if (isOk)
			{
				// Logging out here only pushes MainPage modally; nothing in this method clears
				// Global values.
				await Navigation.PushModalAsync(new MainPage());
			}
		}
	}
}
