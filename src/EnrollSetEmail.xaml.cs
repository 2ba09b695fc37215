/*
 * Collects the user's email as one enrollment step and posts it, with the login and tool passed in
 * by the previous page, to the server's setEmail endpoint. When the reply yields a user, it opens
 * the security-question page with the same login and tool. The server base address in
 * Global.ipPrefix picks the title text and logout wording, and together with the client setting
 * decides whether the logo shows. The parsed user goes into shared static state,
 * svc.BackgroundObject.user, where later pages can read it.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using epass.Factories;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace epass
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EnrollSetEmail : ContentPage
    {
        /// <summary>
        /// Set only in the constructor; used in the request and handed on to EnrollSetQuestion.
        /// </summary>
        string tool = "";
        string login = "";
        public EnrollSetEmail (string toolString, string loginString)
		{
			InitializeComponent();
			NavigationPage.SetHasBackButton(this, false);
            NavigationPage.SetHasNavigationBar(this, false);
            // Accepts a server certificate only when there are no policy errors; a new handler is
            // added each time this page is constructed.
            ServicePointManager.ServerCertificateValidationCallback += (sender, cert, chain, sslPolicyErrors) => { return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None; };
            loginName.Text = "Usuario: " + loginString;

            this.tool = toolString;
            this.login = loginString;

            // Case-sensitive substring test, unlike the lowercased test on the same prefix below.
            if (Global.ipPrefix.Contains("midenex"))
            {
                enrollTitleLabel.Text = "Registro de usuario ePass";
            }
            else
            {
                enrollTitleLabel.Text = "Paso 2 de 3 del registro en ePass";
            }


            // The logo is hidden only for the demo client on a server whose address lacks midenex,
            // with both checks ignoring case.
            if (Global.auxClientApple.ToLower().Equals("demo") && !Global.ipPrefix.ToLower().Contains("midenex"))
            {
                logo.IsVisible = false;
            }

        }

        protected async void ExitClicked(object sender, EventArgs args)
        {
            Boolean action = false;
            if (Global.ipPrefix.Contains("midenex"))
            {
                action = await DisplayAlert("Cerrar sesión", "¿Desea cerrar su sesión?", "OK", "cancel");

            }
            else
            {
                action = await DisplayAlert("Mensaje", "Esta por desloguearse, ¿está seguro que desea hacerlo?", "OK", "cancel");

            }

            // Cancel leaves the user on this page.
            if (action)
            {
                await Navigation.PushModalAsync(new MainPage());
            }
        }

        async void BtnEnrollEmail_Clicked(object sender, EventArgs args)
        {
            actInd.IsRunning = true;
            BtnContinue.IsEnabled = false;

            // Only null is refused here; an empty or blank string goes on to the domain check and
            // the request.
            if (this.EntryEmail.Text == null)
            {
                DisplayAlert("ERROR", "CAMPO DE EMAIL VACÍO", "OK");
            }
            else
            {
                // Substring matches, so any address containing these domains is refused.
                // "@externos.midenex.cl" does not contain "@midenex.cl", so the external
                // subdomains need their own checks.
                if (EntryEmail.Text.ToLower().Contains("@midenex.cl")|| EntryEmail.Text.ToLower().Contains("@caltatec.cl") || EntryEmail.Text.ToLower().Contains("@externos.midenex.cl") || EntryEmail.Text.ToLower().Contains("@externos.caltatec.cl"))
                {
                    DisplayAlert("ERROR", "CORREO NO VÁLIDO", "OK");
                }
                else
                {
                    HttpRequestMessage request = new HttpRequestMessage();

                    // Each value is URL-escaped, and a null login or tool is sent as an empty
                    // value.
                    request.RequestUri = new Uri(Global.ipPrefix + "/enroll/setEmail.jsp?login=" + Uri.EscapeDataString(login ?? "") + "&tool=" + Uri.EscapeDataString(tool ?? "") + "&email=" + Uri.EscapeDataString(EntryEmail.Text));
                    request.Method = HttpMethod.Post;
                    request.Headers.Add("Accept", "text/plain");

                    var client = new HttpClient(new HttpClientHandler());
                    client.Timeout = TimeSpan.FromSeconds(60);
                    try
                    {
                        var response = await client.SendAsync(request);

                        // Any status other than 200 ends without an alert.
                        if (response.StatusCode.ToString() == System.Net.HttpStatusCode.OK.ToString())
                        {
                            var content = response.Content;
                            var jsonResponseString = await content.ReadAsStringAsync();
                            // A plain-text marker means the user is not in the tool; any other
                            // body must be a JSON array, or parsing throws into the catch below.
                            if (jsonResponseString.Contains("send:false"))
                            {
                                DisplayAlert("ERROR", "EL USUARIO NO SE ENCUENTRA EN LA HERRAMIENTA", "OK");
                            }
                            else
                            {
                                JArray jsonArray = JArray.Parse(jsonResponseString);

                                // Each element overwrites the stored user, so the last one wins;
                                // an empty array leaves whatever value was stored before.
                                foreach (JObject obj in jsonArray)
                                {
                                    svc.BackgroundObject.user = UserFactory.getObject(obj);
                                }

                                // Navigation needs a user, which may be left over from an earlier
                                // call when the array was empty.
                                if (svc.BackgroundObject.user != null)
                                {
                                    await Navigation.PushModalAsync(new EnrollSetQuestion(tool, login));
                                }
                            }

                        }
                    }
                    catch (Exception)
                    {
                        // Covers timeouts after the 60 seconds set above, network failures and
                        // malformed JSON.
                        DisplayAlert("AVISO", "Ocurrió un error, reintente más tarde", "OK");
                    }
                }
            }
            // Reached on every path, including the validation alerts and a failed request.
            actInd.IsRunning = false;
            BtnContinue.IsEnabled = true;
        }
     
    }
}
