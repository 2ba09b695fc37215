/*
 * Lets the user set a new password for one tool account and shows the outcome on a result page.
 * The constructor stores the tool name and the target login, falling back to the background user
 * when no login is given, and fills the header labels. Tapping the button runs ValidatePassword.
 * It checks that both entries are filled and equal, then posts the request to
 * updatePassword/set.jsp on Global.ipPrefix. On HTTP 200 it reads the reply and opens
 * ResetPasswordPage with the message, password and ticket. ExitClicked asks for confirmation and
 * then opens MainPage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Android;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Net.Http.Headers;

namespace epass
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChangePasswordPage : ContentPage
    {
        /// <summary>
        /// Account whose password is changed. It comes from the constructor argument, or from the
        /// background user's login when that is null, and is sent as toolLogin.
        /// </summary>
        String login;
        /// <summary>
        /// Tool name shown in ToolNameIP, sent as the tool query parameter and passed on to
        /// ResetPasswordPage.
        /// </summary>
        String toolString = "";

        public ChangePasswordPage(String toolItem, string login, string userName)
        {
            InitializeComponent();
            // Records "change" in the shared static Global.page.
            Global.page = "change";
            NavigationPage.SetHasBackButton(this, false);
            NavigationPage.SetHasNavigationBar(this, false);

            toolString = toolItem;

            EntryPassword1.Text = String.Empty;
            EntryPassword2.Text = String.Empty;

            if (login != null)
                this.login = login;
            else
                this.login = svc.BackgroundObject.user.Login;

            ToolNameIP.Text = toolString;

            // Appends to the label's existing text, so its prefix stays and "Name (login)" follows
            // it.
            if (userName != null)
                userNameIP.Text += userName + " (" + login + ")";
            else
                userNameIP.Text += svc.BackgroundObject.user.Name + " (" + svc.BackgroundObject.user.Login + ")";
                        
            // The logo is hidden only when auxClientApple is "demo" in any letter case and
            // ipPrefix does not contain "midenex", also ignoring case.
            if (Global.auxClientApple.ToLower().Equals("demo") && !Global.ipPrefix.ToLower().Contains("midenex"))
            {
                logo.IsVisible = false;
            }
        }

        async void BtnChangePassword_Clicked(object sender, EventArgs args)
        {
            // The spinner runs and the button is disabled while the request is in flight, so a
            // second tap cannot start another. Both are restored afterwards, whether the call
            // succeeded or the catch below showed its alert.
            actInd.IsRunning = true;
            BtnResetPassword.IsEnabled = false;

            try
            {
                await ValidatePassword();
            }
            catch (Exception)
            {
                // Any exception from ValidatePassword, such as a network failure or the 60-second
                // timeout, ends in this one generic alert.
                await DisplayAlert("AVISO", "Ocurrió un error, reintente más tarde", "OK");
            }

            actInd.IsRunning = false;
            BtnResetPassword.IsEnabled = true;
        }

        private async Task ValidatePassword()
        {
            String password = "";
            String[] parts;
            String ticketNumber = "-1";

            string[] stringSeparators = new string[] { " " };

            string toDisplay = "ERROR: NO FUE POSIBLE REALIZAR EL RESETEO DE LA APLICACION";

            // The checks run in order, and the first one that fails shows its own message without
            // sending any request.
            if (EntryPassword1 != null && EntryPassword1.ToString() != String.Empty && EntryPassword1.Text.Length > 0 && !(EntryPassword1.ToString().Equals("")))
            {
                if (EntryPassword2 != null && EntryPassword2.ToString() != String.Empty && EntryPassword2.Text.Length > 0 && !(EntryPassword2.ToString().Equals("")))
                {
                    if (EntryPassword1.Text.Equals(EntryPassword2.Text))
                    {
                        HttpRequestMessage request = new HttpRequestMessage();
                        // Login and tool are escaped into the query string, and a null value
                        // becomes an empty one.
                        request.RequestUri = new Uri(Global.ipPrefix + "/updatePassword/set.jsp?toolLogin=" + Uri.EscapeDataString(login ?? "") + "&tool=" + Uri.EscapeDataString(toolString ?? ""));
                        request.Method = HttpMethod.Post;
                        // The new password and the web-service account travel in the form body, kept out
                        // of the address.
                        request.Content = new FormUrlEncodedContent(new Dictionary<string, string> {
                            { "password1", EntryPassword1.Text },
                            { "password2", EntryPassword2.Text },
                            { "login", "WEBSERVICE_LOGIN_PLACEHOLDER" },
                            { "webserviceLogin", "WEBSERVICE_LOGIN_PLACEHOLDER" },
                            { "password", "WEBSERVICE_PASSWORD_PLACEHOLDER" },
                            { "webservicePassword", "WEBSERVICE_PASSWORD_PLACEHOLDER" }
                        });
                        request.Headers.Add("Accept", "application/json");

                        System.Net.Http.HttpClient httpClient = new System.Net.Http.HttpClient(new HttpClientHandler());
                        // When this limit runs out, SendAsync throws, and the exception reaches
                        // the catch in the click handler.
                        httpClient.Timeout = TimeSpan.FromSeconds(60);

                        var response = await httpClient.SendAsync(request);

                        // Only status 200 counts as an answer; any other status shows the password
                        // requirements hint.
                        if (response.StatusCode.ToString() == HttpStatusCode.OK.ToString())
                        {
                            var content = response.Content;
                            string data = await content.ReadAsStringAsync();

                            // Line breaks are removed so the body is a single line before it is
                            // split on spaces.
                            data = data.Replace("\r\n", "").Replace("\n", "").Replace("\r", "");
                            data = data.Replace(" \n", "");
                            data = data.Replace("\n", "");

                            // A successful reply reads as "<password> <ticket>", so "abc 123"
                            // gives password "abc" and ticket "123". A reply without a space, or
                            // whose second field contains "-1", keeps the error message, leaves
                            // the password empty and passes the whole body on as the ticket.
                            if (data.Contains(" ") && !data.Split(stringSeparators, StringSplitOptions.None)[1].Contains("-1"))
                            {
                                parts = data.Split(stringSeparators, StringSplitOptions.None);
                                password = parts[0];
                                ticketNumber = parts[1];

                                toDisplay = "La contraseña fue modificada correctamente.";
                            }
                            else
                            {
                                ticketNumber = data;
                            }

                            // The result page opens in both outcomes, and the message it receives
                            // tells success from failure.
                            await Navigation.PushModalAsync(new ResetPasswordPage(toolString, svc.BackgroundObject.user.Login, svc.BackgroundObject.user.Name, toDisplay, password, ticketNumber));
                        }
                        else
                        {
                            DisplayAlert("Error", "Se recomienda chequear los requerimientos de contraseña. Cantidad de caracteres, caracteres especiales, etc.", "OK");
                        }
                    }
                    else
                        DisplayAlert("Error", "Las contraseñas no coinciden.", "OK");
                }
                else
                    DisplayAlert("Error", "Campo de 'Repetir nueva contraseña' vacío.", "OK");
            }
            else
                DisplayAlert("Error", "Campo de 'Nueva contraseña' vacío.", "OK");
            
        }

        protected async void ExitClicked(object sender, EventArgs args)
        {
            // Only the OK answer returns true; cancel leaves the user on this page.
            bool exit = await DisplayAlert("Mensaje", "Esta por desloguearse, ¿está seguro que desea hacerlo?", "OK", "cancel");

            if (exit)
            {
                await Navigation.PushModalAsync(new MainPage());
            }
        }

    }
}
