/*
 * Shows a Xamarin.Forms page for one tool with two routes: the password button opens SendMailPage,
 * and the secret-questions button opens AuthorizatePage with the background user's login and name.
 * In demo mode, both buttons instead open AuthorizatePage with fixed demo values. The constructor
 * stores the tool text and the enroll and lock flags for these handlers, and the exit button opens
 * MainPage after confirmation.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;

namespace epass
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SetPasswordAndSendMailPage : ContentPage
    {
        /// <summary>
        /// Both flags are forwarded unchanged to AuthorizatePage.
        /// </summary>
        bool isEnroll;
        bool isLockUser;
        String toolString = "";
        public SetPasswordAndSendMailPage(string toolItem, bool enroll, bool lockUser)
        {
            InitializeComponent();
            Global.page = "setpasswordandsendmail";
            NavigationPage.SetHasBackButton(this, false);
            NavigationPage.SetHasNavigationBar(this, false);
            isLockUser = lockUser;
            toolString = toolItem;
            isEnroll = enroll;
            toolNameIP.Text = toolString;

            // Demo mode requires auxClientApple to be "demo" and ipPrefix not to contain
            // "midenex", both compared in lower case.
            if ((Global.auxClientApple.ToLower().Equals("demo")) && !Global.ipPrefix.ToLower().Contains("midenex"))
            {
                // Hides the logo in demo mode.
                logo.IsVisible = false;

            }


        }

        async void BtnPassword_Clicked(Object sender, EventArgs args)
        {

            if (Global.auxClientApple.ToLower().Equals("demo") && !Global.ipPrefix.ToLower().Contains("midenex"))
            {

                // The demo push is queued, not awaited, and the method returns before the buttons
                // are disabled, so they stay enabled.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    Navigation.PushModalAsync(new AuthorizatePage("Directorio Activo", "Demo", "Client Demo", false, isLockUser));
                });
                return;



            }

            // Disabling both buttons while the push is awaited keeps repeated taps from stacking
            // pages. They come back once the push completes, not when the pushed page closes.
            BtnPassword.IsEnabled = false;
            BtnSecretQuestions.IsEnabled = false;

            await Navigation.PushModalAsync(new SendMailPage(toolString));

            BtnPassword.IsEnabled = true;
            BtnSecretQuestions.IsEnabled = true;
        }

        async void BtnSecretQuestions_Clicked(Object sender, EventArgs args) {

            if (Global.auxClientApple.ToLower().Equals("demo") && !Global.ipPrefix.ToLower().Contains("midenex"))
            {


                Device.BeginInvokeOnMainThread(async () =>
                {
                    Navigation.PushModalAsync(new AuthorizatePage("Directorio Activo", "Demo", "Client Demo", false, isLockUser));
                });
                return;



            }

            BtnPassword.IsEnabled = false;
            BtnSecretQuestions.IsEnabled = false;

            // BackgroundObject.user must already be set when this is tapped.
            await Navigation.PushModalAsync(new AuthorizatePage(toolString, epass.svc.BackgroundObject.user.Login, epass.svc.BackgroundObject.user.Name, isEnroll, isLockUser));

            BtnPassword.IsEnabled = true;
            BtnSecretQuestions.IsEnabled = true;

        }

        protected async void ExitClicked(Object sender, EventArgs args) {

            var res = false;
            // This check is case-sensitive, unlike the demo checks, and only chooses the dialog
            // wording.
            if (Global.ipPrefix.Contains("midenex"))
            {
                res = await DisplayAlert("Cerrar sesión", "¿Desea cerrar su sesión?", "OK", "cancel");
            }
            else
            {
                res = await DisplayAlert("Mensaje", "Esta por desloguearse, ¿está seguro que desea hacerlo?", "OK", "cancel");
            }
            if (res)
            {
                // Opens MainPage as a modal page without awaiting it.
                Navigation.PushModalAsync(new MainPage());
            }
        }
    }
}
