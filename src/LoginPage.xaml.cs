/*
 * Implements a login page that takes a user name for a named tool, asks the server about it, and
 * opens the next page based on the reply. The constructor records page state in Global and sets
 * the labels. ButtonClicked locks the inputs, checks for an empty field and for names in
 * Global.userTemporaryEnrollList, and otherwise awaits ValidateUser. It then unlocks the inputs.
 * ValidateUser matches marker strings in the response body in a fixed order. Any other reply is
 * parsed as a user array into BackgroundObject.user before the next page opens.
 */
using System;
using System.Net;
using Newtonsoft.Json;
using epass.svc;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using epass;
using Android.Runtime;
using Android.Security;
using Android.OS;
using Java.Net;
using Javax.Net.Ssl;
using Java.Security.Cert;
using Java.IO;
using System.Net.Security;
using System.Net.Http;
using System.Threading.Tasks;

namespace epass
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        /// <summary>
        /// Forwarded as the lock flag to every SetPasswordAndSendMailPage this page opens.
        /// </summary>
        bool isLockUser;
        /// <summary>
        /// The tool name is used for the heading, the request's tool parameter and both follow-up
        /// pages.
        /// </summary>
        string toolString = "";
        public LoginPage(string toolItem, bool returnToMainPage)
        {
            InitializeComponent();
            Global.page = "login";
            Global.tool = toolItem;
            Global.buttonLogin = false;
            NavigationPage.SetHasBackButton(this, false);
            NavigationPage.SetHasNavigationBar(this, false);

            // The MainPage push is not awaited, so it is stacked modally while this constructor
            // keeps running.
            if (returnToMainPage)
            {
                Navigation.PushModalAsync(new MainPage());
            }
            toolString = toolItem;
            ToolName.Text = toolString;

            if (Global.ipPrefix.ToLower().Contains("midenex"))
            {
                labelToolName.Text = "Ingreso MIDENEX";
            }
            else
            {
                labelToolName.Text = "Login " + toolString;
            }

            // This is the same condition that makes ButtonClicked skip server validation, so demo
            // builds never show the logo or contact the server.
            if (Global.auxClientApple.ToLower().Equals("demo") && !Global.ipPrefix.ToLower().Contains("midenex"))
            {
                logo.IsVisible = false;
            }
        }
		async private Task ValidateUser()
		{
            var request = new HttpRequestMessage();
            // Each value is percent-escaped so a login containing "&" or "=" cannot split into
            // extra parameters, for example "a&b" becomes "a%26b".
            request.RequestUri = new Uri(Global.ipPrefix + "/user/get.jsp?toolLogin=" + EncodeQueryValue(EntryLogin.Text) + "&tool=" + EncodeQueryValue(toolString) +
                             "&login=" + EncodeQueryValue(Global.ePassLogin) + "&webserviceLogin=" + EncodeQueryValue(Global.ePassLogin) +
                             "&password=" + EncodeQueryValue(Global.ePassPassword) + "&webservicePassword=" + EncodeQueryValue(Global.ePassPassword));

            request.Method = HttpMethod.Post;
            request.Headers.Add("Accept", "text/plain");
            var client = new HttpClient(new HttpClientHandler());
            client.Timeout = TimeSpan.FromSeconds(60);

            HttpResponseMessage response = await client.SendAsync(request);
            // Only a 200 reply is inspected; any other status returns with no alert.
            if (response.StatusCode.ToString() == System.Net.HttpStatusCode.OK.ToString())
            {
                HttpContent content = response.Content;
                var body = await content.ReadAsStringAsync();

                // Order matters because this marker contains
                // "FINISHED_EPASS_TOOL_LOGIN_NOT_EXIST". If the shorter check ran first, an AT_ALL
                // reply would be treated as a temporary user.
                if (body.Contains("FINISHED_EPASS_TOOL_LOGIN_NOT_EXISTS_AT_ALL"))
                {
                    await DisplayAlert("AVISO", "SI EL USUARIO SE ENCUENTRA REGISTRADO EN NUESTRA BASE DE DATOS, SE LE ENVIARÁ UN MAIL AL CORREO REGISTRADO.", "OK");
                    return;
                }
                else if (body.Contains("FINISHED_EPASS_TOOL_LOGIN_ERROR"))
                {
                    await DisplayAlert("ERROR DE USUARIO", "USUARIO INVALIDO", "OK");
                    return;
                }
                else if (body.Contains("FINISHED_EPASS_TOOL_LOGIN_DISABLED"))
                {
                    await DisplayAlert("ERROR DE USUARIO", "EL USUARIO NO ESTA HABILITADO EN LA HERRAMIENTA", "OK");
                    return;
                }
                else if (body.Contains("FINISHED_EPASS_TOOL_CONNECT_ERROR"))
                {
                    // Returns without an alert; the caller still re-enables the inputs.
                    return;
                }
                else if (body.Contains("FINISHED_EPASS_TOOL_LOGIN_NOT_EXIST")) //USUARIO TEMPORAL
                {
                    // Remembering the name lets later clicks go straight to EnrollSetPassword
                    // without another request.
                    Global.userTemporaryEnrollList.Add(EntryLogin.Text);
                    Navigation.PushModalAsync(new EnrollSetPassword(toolString, EntryLogin.Text));
                    return;
                }
                else
                {
                    // A body that is not a JSON array throws here and reaches ButtonClicked's
                    // catch. Each element overwrites the stored user, so the last one wins. An
                    // empty array keeps the previous user but still navigates.
                    JArray userJson = JArray.Parse(body);
                    foreach (JObject json in userJson)
                    {
                        BackgroundObject.user = epass.Factories.UserFactory.getObject(json);
                    }
                    Navigation.PushModalAsync(new SetPasswordAndSendMailPage(toolString, false, isLockUser));
                    return;
                }
            }
        }
        private static string EncodeQueryValue(string value)
        {
            // Null is mapped to an empty string because Uri.EscapeDataString throws on null.
            return Uri.EscapeDataString(value ?? "");
        }
        async void ButtonClicked(Object sender, EventArgs args)
        {
            // The demo branch opens the password page for a fixed tool and does not touch the busy
            // indicator.
            if (Global.auxClientApple.ToLower().Equals("demo") && !Global.ipPrefix.ToLower().Contains("midenex"))
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    Navigation.PushModalAsync(new SetPasswordAndSendMailPage("Directorio Activo", false, isLockUser));
                    return;
                });
            }
            else
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // Inputs stay locked until the final BeginInvokeOnMainThread block, which
                    // prevents a second click during the request.
                    actInd.IsRunning = true;
                    EntryLogin.IsEnabled = false;
                    BtnContinue.IsEnabled = false;
                });
                bool tempUserFound = false;
                try
                {
                    // Only null triggers this alert; an empty string goes on to validation.
                    if (EntryLogin.Text == null)
                    {
                        if (Global.ipPrefix.Contains("midenex"))
                        {
                            Application.Current.MainPage.DisplayAlert("POR FAVOR INGRESE USUARIO", "CAMPO DE USUARIO VACIO", "OK");
                        }
                        else
                        {
                            Application.Current.MainPage.DisplayAlert("ERROR", "CAMPO DE USUARIO VACIO", "OK");
                        }
                    }
                    else if(Global.userTemporaryEnrollList != null && Global.userTemporaryEnrollList.Count>0)
                    {
                        foreach(string u in Global.userTemporaryEnrollList)
                        {
                            // Matching ignores case, so "JDoe" matches a stored "jdoe".
                            if(u.ToLower().Equals(EntryLogin.Text.ToLower()))
                            {
                                tempUserFound = true;
                                break;
                            }
                        }
                        if(tempUserFound)
                        {
                            Navigation.PushModalAsync(new EnrollSetPassword(toolString, EntryLogin.Text));
                        }
                        else
                        {
                            await ValidateUser();
                        }
                    }
                    else
                    {
                        await ValidateUser();
                    }
                }
                catch (Exception)
                {
                    await DisplayAlert("AVISO", "Ocurrió un error, reintente más tarde", "OK");
                }

                // This runs after every path in the else branch, including the empty-field alert
                // and the caught exception.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    actInd.IsRunning = false;
                    EntryLogin.IsEnabled = true;
                    BtnContinue.IsEnabled = true;
                });
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // Ends the app's own process instead of navigating back, so the return value has no
            // visible effect.
            Process.KillProcess(Process.MyPid());
            return false;
        }
    }
}
