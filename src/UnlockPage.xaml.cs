/*
 * Shows an unlock screen for a chosen tool, with labels for the tool, the user's name and login,
 * and a message. The logo is hidden for the demo client when the IP prefix lacks "sura". Continue
 * opens the tool's index page modally, passing fixed demo values in that demo case or the
 * logged-in user's login and name otherwise. Exit asks for confirmation, worded by the "sura"
 * prefix, and pushes the main page modally on agreement.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using epass.svc;
using System.Net.Http;

namespace epass
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class UnlockPage : ContentPage
	{
		/// <summary>
		/// Keeps the tool name from the constructor so the continue handler can hand it to the
		/// index page.
		/// </summary>
		private string toolString = "";

		public UnlockPage (string toolItem,string login,string userName,string message)
		{
			InitializeComponent ();
			Global.page = "unlock";
            NavigationPage.SetHasBackButton(this, false); //NO BACK
            NavigationPage.SetHasNavigationBar(this, false);

			toolString = toolItem;
			//Set label view data
			toolNameUP.Text = toolString;
			// Appends to the label's existing text, so a userName and login show as "userName
			// (login)" after it.
			userNameUP.Text += userName + " (" + login + ")";
			messageInScreen.Text = message;
            //checking for aux client apple
            if (Global.auxClientApple.ToLower().Equals("demo") && !Global.ipPrefix.ToLower().Contains("sura"))
            {
                logo.IsVisible = false;
            }               
		}
        /// <summary>
        /// handler when the user choose to continue.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="args">Arguments.</param>
        async void BtnContinueUP_Clicked(object sender, EventArgs args)
        {
            if (Global.auxClientApple.ToLower().Equals("demo") && !Global.ipPrefix.ToLower().Contains("sura"))
            {
                 Navigation.PushModalAsync(new IndexPage(toolString,"Demo","Demo client")); //indexpage(tool selected)
            }
            else {
                // Disabling the button while the push is awaited stops extra taps from opening
                // more index pages until it completes.
                BtnContinueUP.IsEnabled = false;
                await Navigation.PushModalAsync(new IndexPage(toolString, BackgroundObject.user.Login, BackgroundObject.user.Name)); //indexpage(tool selected)
                BtnContinueUP.IsEnabled = true;
            }

        }
        /// <summary>
        /// return to the login screen.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="args">Arguments.</param>
        protected async void ExitClicked(Object sender, EventArgs args)
        {
            // cerrando la sesion de la aplicacion
            bool answer = false;
            if (Global.ipPrefix.Contains("sura"))
            {
                answer = await DisplayAlert("Cerrar sesión", "¿Desea cerrar su sesión?", "OK", "cancel");
            }
            else
            {
                answer = await DisplayAlert("Mensaje", "Esta por desloguearse, ¿está seguro que desea hacerlo?", "OK", "cancel");
            }
            // Cancel returns false, leaving the user on this page.
            if (answer)
            {
                await Navigation.PushModalAsync(new MainPage());
            }
        }
	}       
}
