/*
 * Takes the password the user received by e-mail and checks it with the web service before letting
 * the user in. The login comes from BackgroundObject.user, which must be set before Continue is
 * tapped. The tool given to the constructor is sent with the check and passed on to IndexPage on
 * success. An empty entry is refused on the device without any request, and logging out pushes a
 * fresh MainPage modally, as on IndexPage.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using epass.svc;

namespace epass
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SetPasswordPage : ContentPage
    {
        String toolString = "";

        /// <summary>
        /// Takes the password that SendMailPage had e-mailed to the user.
        /// </summary>
        public SetPasswordPage(String toolItem)
        {
            InitializeComponent();
            Global.page = "setpassword";
            NavigationPage.SetHasBackButton(this, false);
            NavigationPage.SetHasNavigationBar(this, false);
            toolString = toolItem;
            if (Global.auxClientApple.ToLower().Equals("demo") && !Global.ipPrefix.ToLower().Contains("midenex"))
            {
                logo.IsVisible = false;
            }
        }

        async void BtnContinue_Clicked(object sender, EventArgs args)
        {
            // The spinner and the disabled button also cover the empty-field alert; both are reset
            // at the end on every path.
            actInd.IsRunning = true;
            BtnContinue.IsEnabled = false;

            if (string.IsNullOrEmpty(EntryPassword.Text))
            {
                await DisplayAlert("ERROR", "CAMPO DE CONTRASEÑA VACÍO", "OK");
            }
            else
            {
                HttpRequestMessage request = new HttpRequestMessage();
                // Login and tool must not be null: EscapeDataString throws on null, and this line
                // sits outside the try below.
                request.RequestUri = new Uri(Global.ipPrefix + "/setPasswordAndSendEmail/validate.jsp?login=" + Uri.EscapeDataString(BackgroundObject.user.Login) + "&tool=" + Uri.EscapeDataString(toolString));
                request.Method = HttpMethod.Post;
                // The password travels in the form-encoded body rather than in the query string.
                request.Content = new FormUrlEncodedContent(new Dictionary<string, string> {
                    { "password", EntryPassword.Text }
                });
                request.Headers.Add("Accept", "text/plain");
                HttpClient httpClient = new HttpClient(new HttpClientHandler());
                httpClient.Timeout = TimeSpan.FromSeconds(60);
                try
                {
                    HttpResponseMessage response = await httpClient.SendAsync(request);
                    // The body is read whatever the status. Success needs both status 200 and the
                    // text "validate:true" somewhere in the reply.
                    string result = await response.Content.ReadAsStringAsync();
                    if (response.StatusCode.ToString() == System.Net.HttpStatusCode.OK.ToString() && result.Contains("validate:true"))
                    {
                        await Navigation.PushModalAsync(new IndexPage(toolString, BackgroundObject.user.Login, BackgroundObject.user.Name));
                    }
                    else
                    {
                        // Any other reply, including a server error status, is reported as a wrong
                        // password.
                        await DisplayAlert("ERROR de CONTRASEÑA", "CONTRASEÑA INCORRECTA", "OK");
                    }
                }
                catch (Exception)
                {
                    // Only failures to send or to read land here, such as the 60-second timeout
                    // expiring.
                    await DisplayAlert("AVISO", "Ocurrió un error, reintente más tarde", "OK");
                }
            }

            actInd.IsRunning = false;
            BtnContinue.IsEnabled = true;
        }

        protected async void ExitClicked(object sender, EventArgs args)
        {
            bool isOk = false;
            if (Global.ipPrefix.Contains("midenex"))
            {
                isOk = await DisplayAlert("Cerrar sesión", "¿Desea cerrar su sesión?", "OK", "cancel");
            }
            else
            {
                isOk = await DisplayAlert("Mensaje", "Esta por desloguearse, ¿está seguro que desea hacerlo?", "OK", "cancel");
            }
            if (isOk)
            {
                await Navigation.PushModalAsync(new MainPage());
            }
        }
    }
}
