using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net;
using System.Net.Http;

namespace epass

{
    /// <summary>
    /// Clase para la página que permite ingresar la contraseña actual del usuario en Active Directory para iniciar el proceso de enrolamiento.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EnrollSetPassword : ContentPage
    {
        /// <summary>
        /// Variable herramienta.
        /// </summary>
        string tool = "";

        /// <summary>
        /// Variable login.
        /// </summary>
        string login = "";


        /// <summary>
        /// Constructor. 
        /// </summary>
        /// <param name="toolString">Tool string.</param>
        /// <param name="loginString">Login string.</param>
		public EnrollSetPassword(String toolString, String loginString)
        {
			InitializeComponent();
			// With no back button and no bar, the exit image is the only way out of this page.
			NavigationPage.SetHasBackButton(this,false);
			NavigationPage.SetHasNavigationBar(this,false);

			loginName.Text = "Usuario: " + loginString;
			// For example, tool "AD" shows "Contraseña actual (AD)".
			labelToolPassword.Text = "Contraseña actual (" + toolString + ")";
			tool = toolString;
			login = loginString;

			// The title depends only on whether the server prefix contains "midenex".
			if (Global.ipPrefix.Contains ("midenex")) {
				enrollTitleLabel.Text = "Registro de usuario ePass";
			} else {
				enrollTitleLabel.Text = "Paso 1 de 3 del registro en ePass";
			}
            //si no es production y es demo no mostramos el logo ya que la imagen es de midenex. si es production si la mostramos (para pruebas)
            if (Global.auxClientApple.ToLower().Equals("demo") && !Global.ipPrefix.ToLower().Contains("midenex"))
            {
                logo.IsVisible = false;
            }

		}

		/// <summary>
		/// Al cerrar la app volvemos a la pantalla del login.
		/// </summary>
		/// <returns>The clicked.</returns>
		/// <param name="sender">Sender.</param>
		/// <param name="args">Arguments.</param>
		protected async void ExitClicked(Object sender, EventArgs args){

            

            bool answer = false;

			if (Global.ipPrefix.Contains ("midenex")) {
				answer = await DisplayAlert ("Cerrar sesión", "¿Desea cerrar su sesión?", "OK", "cancel");

            } else {
				answer = await DisplayAlert ("Mensaje", "Esta por desloguearse, ¿está seguro que desea hacerlo?", "OK", "cancel");
			}
			if (answer) {
				await Navigation.PushModalAsync(new MainPage ());
			}
		}


        /// <summary>
        /// Servlet para validar que el usuario tiene y enviar a la página para la pregunta o el email.
        /// </summary>
        /// <returns>The and go to email or question.</returns>
		private async Task ValidateAndGoToEmailOrQuestion(){
			
			var uri = new Uri (Global.ipPrefix+ "/enroll/sendQuestionOrEmail.jsp?login="+Uri.EscapeDataString(login)+"&tool="+Uri.EscapeDataString(tool));

			var request = new HttpRequestMessage ();
			request.RequestUri = uri;
			request.Method = HttpMethod.Post;
			request.Headers.Add ("Accept", "text/plain");
			var client = new HttpClient(new HttpClientHandler());
            // Waits 60 seconds instead of the HttpClient default of 100.
            client.Timeout = new TimeSpan(0, 0, 60);
            var response = await client.SendAsync (request);

			if (response.StatusCode.ToString () == HttpStatusCode.OK.ToString()) {

				HttpContent content = response.Content;
				string stringReceived = await content.ReadAsStringAsync();
				// No password is sent here. Any 200 reply containing "email" leads to the email
				// step, and every other 200 reply leads to the question step.
				if (stringReceived.Contains ("email")) {
					Navigation.PushModalAsync (new EnrollSetEmail (tool, login));
				} else {
					Navigation.PushModalAsync (new EnrollSetQuestion (tool, login));
				}

			}			

		}

        /// <summary>
        /// Servlet para validar la contraseña ingresada y enviar a la herramienta que corresponda
        /// </summary>
        /// <returns>The en roll password clicked.</returns>
        /// <param name="sender">Sender.</param>
        /// <param name="args">Arguments.</param>
		private async void BtnEnrollPassword_Clicked(Object sender, EventArgs args){

			// The button stays disabled until the request finishes, so a second tap cannot send a
			// second request.
			actInd.IsRunning = true;
			BtnContinue.IsEnabled = false;

			// Only null, empty or a single space counts as empty. Two or more spaces, or a padded
			// password, are sent as typed.
			if (EntryPassword.Text == null || EntryPassword.Text.ToLower ().Equals ("") || EntryPassword.Text.ToLower ().Equals (" ")) {
				DisplayAlert ("ERROR", "CAMPO DE CONTRASEÑA VACÍO", "OK");
			} else {
				var uri = new Uri (Global.ipPrefix+ "/enroll/sendQuestionOrEmail.jsp?login="+Uri.EscapeDataString(login)+"&tool="+Uri.EscapeDataString(tool));

				var request = new HttpRequestMessage ();
				request.RequestUri = uri;
				request.Method = HttpMethod.Post;
				// The password travels in the form body; login and tool go escaped in the query
				// string.
				request.Content = new FormUrlEncodedContent (new Dictionary<string, string> {
					{ "password", EntryPassword.Text }
				});
				request.Headers.Add ("Accept", "text/plain");
				var client = new HttpClient(new HttpClientHandler());
                client.Timeout = new TimeSpan(0, 0, 60);
				try
				{
                    var response = await client.SendAsync (request);
					// Only status 200 reads the body; any other status ends with no message.
					if (response.StatusCode.ToString () == HttpStatusCode.OK.ToString()) {
					
						HttpContent content = response.Content;
						string stringReceived = await content.ReadAsStringAsync();
						// Error markers are checked before "email" and "question", so a reply with an
						// error marker never navigates. A reply matching none of them leaves the user
						// on this page.
						if (stringReceived.Contains ("error_wrong_password")) {
							DisplayAlert ("ERROR de CONTRASEÑA", "CONTRASEÑA INCORRECTA", "OK");
						} else if (stringReceived.Contains ("error_is_locked")) {
							DisplayAlert ("ERROR de USUARIO", "EL USUARIO SE ENCUENTRA BLOQUEADO", "OK");
						} else if (stringReceived.Contains ("error_cannot_connect")) {
							DisplayAlert ("ERROR", "PROBLEMAS DE CONEXION CON LA BASE", "OK");
						} else if (stringReceived.Contains ("error_reset_password")) {
							DisplayAlert ("ERROR", "EL USUARIO TIENE ASIGNADO UNA CONTRASEÑA TEMPORAL. SE DEBE RESETEAR EL USUARIO", "OK");
						} else if (stringReceived.Contains ("error_expired")) {
							DisplayAlert ("ERROR", "EL USUARIO SE ENCUENTRA EXPIRADO", "OK");
						} else if (stringReceived.Contains ("email")) {
							await Navigation.PushModalAsync (new EnrollSetEmail(tool,login));
						} else if (stringReceived.Contains ("question")) {
							await Navigation.PushModalAsync (new EnrollSetQuestion(tool,login));
						}

					}
				}
				catch (Exception)
				{
					DisplayAlert ("AVISO", "Ocurrió un error, reintente más tarde", "OK");
				}

			}

			// Reached after the empty-field alert, a non-OK status, any reply text or a failed
			// request, so the page is usable again.
			actInd.IsRunning = false;
			BtnContinue.IsEnabled = true;
		}
    }
}
