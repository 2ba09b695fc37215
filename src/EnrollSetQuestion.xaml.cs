/*
 * Runs the security-question step of ePass enrollment. The constructor shows the login, chooses
 * the title and logo from Global settings and starts loading the question list, which fills three
 * pickers behind a placeholder entry. The QuestionSelected handlers record each picker's choice
 * and keep the three questions distinct by resetting a clashing picker to the placeholder. The
 * continue button checks that every question is chosen and every answer filled, then posts them
 * with the login and tool as a form. On success it stores the returned user in
 * BackgroundObject.user, drops the login from the temporary enrollment list and opens
 * SetPasswordAndSendMailPage, while the exit button asks before returning to MainPage.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using epass.Classes;
using Newtonsoft.Json.Linq;
using epass.Factories;
using System.Net.Security;
using System.Threading.Tasks;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

namespace epass
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class EnrollSetQuestion : ContentPage
	{
		/// <summary>
		/// Scratch holder reused for each parsed entry; only userQuestionList keeps the results.
		/// </summary>
		private UserQuestions userQuestion;
		private string tool = "";
		private string login = "";
		/// <summary>
		/// Text last read from each picker: "" until its handler first runs, then a question or the
		/// placeholder; ButtonClicked validates and sends these values.
		/// </summary>
		private string selectedQuestion1 = "";
		private string selectedQuestion2 = "";
		private string selectedQuestion3 = "";

        /// <summary>
        /// Filled by setQuestionsInfo; only its count is read, as the sign that the list loaded.
        /// </summary>
        List<UserQuestions> userQuestionList = new List<UserQuestions>();

		public EnrollSetQuestion (string toolString, string loginString)
		{
			InitializeComponent ();

			Global.page = "enrollSetQuestion";

			// With no back button or navigation bar, the page is left only through the continue or
			// exit buttons.
			NavigationPage.SetHasBackButton(this,false);
			NavigationPage.SetHasNavigationBar (this, false);

			loginName.Text = "Usuario: " + loginString;
			this.tool = toolString;
			this.login = loginString;

			// This test is case-sensitive, unlike the logo test below, which lowercases both
			// values.
			if(Global.ipPrefix.Contains("midenex")) {
				this.enrollTitleLabel.Text = "Registro de usuario ePass";
			} else {
				this.enrollTitleLabel.Text = "Paso 3 de 3 del registro en ePass";
			}
			this.Answer1.Text = string.Empty;
			this.Answer2.Text = string.Empty;
			this.Answer3.Text = string.Empty;

			// The logo is hidden only for the demo client, in any letter case, on hosts whose
			// address lacks midenex.
			if (Global.auxClientApple.ToLower().Equals("demo") && !Global.ipPrefix.ToLower().Contains("midenex"))
            {
                this.logo.IsVisible = false;
            }

			// Not awaited, so the constructor returns before the question list arrives. The
			// pickers start disabled in XAML and are only enabled once the list has loaded.
			setQuestionsInfo ();
		}

		/// <summary>
		/// Loads the question list with a GET and fills all three pickers with the same items: the
		/// placeholder at index 0, then each question in server order. A non-OK status or any
		/// exception leaves userQuestionList empty, which disables the continue button and shows an
		/// alert instead of revealing the form.
		/// </summary>
		private async Task setQuestionsInfo(){
			HttpRequestMessage message = new HttpRequestMessage();
			message.RequestUri = new Uri(Global.ipPrefix + "/mobile/getQuestionList.jsp");
			message.Method = HttpMethod.Get;
			message.Headers.Add("Accept", "application/json");
			var httpClient = new HttpClient(new HttpClientHandler());
			httpClient.Timeout = TimeSpan.FromSeconds(60);

			try
			{
				HttpResponseMessage response = await httpClient.SendAsync(message);

				// Status is compared through the enum names, so only 200 passes; any other status
				// skips parsing and leaves the list empty for the check below.
				if (response.StatusCode.ToString() == HttpStatusCode.OK.ToString())
				{
					string jsonString = await response.Content.ReadAsStringAsync();
					// The body must be a JSON array of objects carrying a question field; for
					// example, two entries give each picker three items, the placeholder plus both
					// questions.
					JArray json = JArray.Parse(jsonString);

					string defaultText = "Seleccione una opción";
					PickerQuestion1.Items.Add(defaultText); 
					PickerQuestion2.Items.Add(defaultText); 
					PickerQuestion3.Items.Add(defaultText);

					foreach (JObject jsonObject in json)
					{
						if (jsonObject != null)
						{
							userQuestion = new UserQuestions();
							userQuestion.Question = jsonObject.GetValue("question").ToString();
							userQuestionList.Add(userQuestion);

							PickerQuestion1.Items.Add(userQuestion.Question);
							PickerQuestion2.Items.Add(userQuestion.Question);
							PickerQuestion3.Items.Add(userQuestion.Question);
						}
					}
				}
			}
			catch (Exception)
			{
				// A partly read list is dropped, as a refused request leaves none.
				userQuestionList.Clear();
			}
			// Without the list no question can be chosen, so the form is not offered.
			if (userQuestionList.Count == 0)
			{
				BtnContinue.IsEnabled = false;
				DisplayAlert("AVISO", "Ocurrió un error, reintente más tarde", "OK");
				return;
			}
			// Enabling and selecting index 0 run on the UI thread, so each picker starts on the
			// placeholder before the grid appears.
			Device.BeginInvokeOnMainThread(async () =>
			{
				PickerQuestion1.IsEnabled = true;
				PickerQuestion2.IsEnabled = true;
				PickerQuestion3.IsEnabled = true;

				PickerQuestion1.SelectedIndex = 0;
				PickerQuestion2.SelectedIndex = 0;
				PickerQuestion3.SelectedIndex = 0;

				gridMainPage.IsVisible = true;
			});
		}

		/// <summary>
		/// Stores picker 1's text and, unless it is the placeholder, checks it against question 2
		/// and then question 3, skipping either while it is still "". On a clash the alert names
		/// the other field and picker 1 returns to the placeholder; the flag stops a clash with
		/// question 2 from also testing question 3. Example: with question 2 set to A, choosing A
		/// here alerts about field 2 and resets picker 1.
		/// </summary>
		void QuestionSelected1(object sender, EventArgs e)
		{
			selectedQuestion1 = PickerQuestion1.SelectedItem.ToString();

			bool questionIsSelected = false;

			if (!selectedQuestion1.Equals("Seleccione una opción")) {
				if (!selectedQuestion2.Equals("")) {
					if (selectedQuestion1.Equals(selectedQuestion2)) {
						DisplayAlert("ERROR DE PREGUNTA", "ESTA PREGUNTA YA SE ENCUENTRA SELECCIONADA EN EL CAMPO DE PREGUNTA 2. SELECCIONE OTRA PREGUNTA DISTINTA", "OK");
						PickerQuestion1.SelectedIndex = 0;
						questionIsSelected = true;
					}
				}
				if(!questionIsSelected) {
					if (!selectedQuestion3.Equals("")) {
						if (selectedQuestion1.Equals(selectedQuestion3)) {
							DisplayAlert("ERROR DE PREGUNTA", "ESTA PREGUNTA YA SE ENCUENTRA SELECCIONADA EN EL CAMPO DE PREGUNTA 3. SELECCIONE OTRA PREGUNTA DISTINTA", "OK");
							PickerQuestion1.SelectedIndex = 0;
						}
					}
				}
			}
		}

		/// <summary>
		/// Same check for picker 2, against question 1 first and then question 3.
		/// </summary>
		void QuestionSelected2(object sender, EventArgs e)
		{
			selectedQuestion2 = PickerQuestion2.SelectedItem.ToString();
			bool questionIsSelected = false;

			if (!selectedQuestion2.Equals("Seleccione una opción")) {
				if (!selectedQuestion1.Equals("")) {
					if (selectedQuestion2.Equals(selectedQuestion1)) {
						DisplayAlert("ERROR DE PREGUNTA", "ESTA PREGUNTA YA SE ENCUENTRA SELECCIONADA EN EL CAMPO DE PREGUNTA 1. SELECCIONE OTRA PREGUNTA DISTINTA", "OK");
						PickerQuestion2.SelectedIndex = 0;
						questionIsSelected = true;
					}
				}
				if(!questionIsSelected) {
					if (!selectedQuestion3.Equals("")) {
						if (selectedQuestion2.Equals(selectedQuestion3)) {
							DisplayAlert("ERROR DE PREGUNTA", "ESTA PREGUNTA YA SE ENCUENTRA SELECCIONADA EN EL CAMPO DE PREGUNTA 3. SELECCIONE OTRA PREGUNTA DISTINTA.", "OK");
							PickerQuestion2.SelectedIndex = 0;
						}
					}
				}
			}
		}

		/// <summary>
		/// Same check for picker 3, against question 1 first and then question 2.
		/// </summary>
		void QuestionSelected3(object sender, EventArgs e)
		{
			selectedQuestion3 = PickerQuestion3.SelectedItem.ToString();
			bool questionIsSelected = false;

			if (!selectedQuestion3.Equals("Seleccione una opción")) {
				if (!selectedQuestion1.Equals("")) {
					if (selectedQuestion3.Equals(selectedQuestion1)) {
						DisplayAlert("ERROR DE PREGUNTA", "ESTA PREGUNTA YA SE ENCUENTRA SELECCIONADA EN EL CAMPO DE PREGUNTA 1. SELECCIONE OTRA PREGUNTA DISTINTA.", "OK");
						PickerQuestion3.SelectedIndex = 0;
						questionIsSelected = true;
					}
				}
				if(!questionIsSelected) {
					if (!selectedQuestion2.Equals("")) {
						if (selectedQuestion3.Equals(selectedQuestion2)) {
							DisplayAlert("ERROR DE PREGUNTA", "ESTA PREGUNTA YA SE ENCUENTRA SELECCIONADA EN EL CAMPO DE PREGUNTA 2. SELECCIONE OTRA PREGUNTA DISTINTA.", "OK");
							PickerQuestion3.SelectedIndex = 0;
						}
					}
				}
			}
		}

		private async void ButtonClicked(object sender, EventArgs args){
			// Disabled while the attempt runs to stop repeated sends; the last statement of the
			// method enables it again.
			BtnContinue.IsEnabled=false;

			bool isValid = false;

			// Checks run in field order, question then answer, and only the first failure is
			// reported; an answer passes with one or more characters, spaces included.
			if(!selectedQuestion1.Equals("Seleccione una opción")){
				if(Answer1!=null && Answer1.ToString()!=string.Empty && Answer1.Text.Length>0 && !Answer1.ToString().Equals("") ){
					if(!selectedQuestion2.Equals("Seleccione una opción")){
						if(Answer2!=null && Answer2.ToString()!=string.Empty && Answer2.Text.Length>0 && !Answer2.ToString().Equals("") ){
							if(!selectedQuestion3.Equals("Seleccione una opción")){
								if(Answer3!=null && Answer3.ToString()!=string.Empty  && Answer3.Text.Length>0 && !Answer3.ToString().Equals("")){
									isValid = true;
								} else {
									DisplayAlert("ERROR", "CAMPO DE RESPUESTA 3 VACÍO", "OK");
								}
							} else {
								DisplayAlert("ERROR", "SELECCIONE UNA OPCIÓN EN EL CAMPO DE PREGUNTA 3", "OK");
							}
						} else {
							DisplayAlert("ERROR", "CAMPO DE RESPUESTA 2 VACÍO", "OK");
						}
					} else {
						DisplayAlert("ERROR", "SELECCIONE UNA OPCIÓN EN EL CAMPO DE PREGUNTA 2", "OK");
					}
				} else {
					DisplayAlert("ERROR", "CAMPO DE RESPUESTA 1 VACÍO", "OK");
				}
			} else {
				DisplayAlert("ERROR", "SELECCIONE UNA OPCIÓN EN EL CAMPO DE PREGUNTA 1", "OK");
			}
			
			if (isValid) {
				// Field names carry a -N suffix per pair, and questions go as their full text
				// rather than as picker indexes.
				var formParams = new List<KeyValuePair<string, string>> {
					new KeyValuePair<string, string>("login", login),
					new KeyValuePair<string, string>("tool", tool),
					new KeyValuePair<string, string>("question_-1", selectedQuestion1),
					new KeyValuePair<string, string>("question_-2", selectedQuestion2),
					new KeyValuePair<string, string>("question_-3", selectedQuestion3),
					new KeyValuePair<string, string>("answer_-1", Answer1.Text),
					new KeyValuePair<string, string>("answer_-2", Answer2.Text),
					new KeyValuePair<string, string>("answer_-3", Answer3.Text)
				};
				HttpRequestMessage message = new HttpRequestMessage();
				message.RequestUri = new Uri(Global.ipPrefix + "/enroll/setQuestion.jsp");
				message.Method = HttpMethod.Post;
				message.Content = new FormUrlEncodedContent(formParams);
				message.Headers.Add("Accept", "text/plain");
				var httpClient = new HttpClient(new HttpClientHandler());
				httpClient.Timeout = TimeSpan.FromSeconds(60);

				try
				{
					HttpResponseMessage response = await httpClient.SendAsync(message);
				
					// A non-OK status ends without any alert; only the load:false marker or an
					// exception tells the user something went wrong.
					if (response.StatusCode.ToString() == HttpStatusCode.OK.ToString()){
						string jsonString = await response.Content.ReadAsStringAsync();
						// This plain-text marker in the body means the server did not store the
						// set; no user is stored and the page stays open.
						if (jsonString.Contains ("load:false")) {
							DisplayAlert ("ERROR", "SE PRODUJO UN ERROR AL CARGAR LAS PREGUNTAS Y LAS RESPUESTAS SECRETAS", "OK");
						} else {
							JArray json = JArray.Parse (jsonString);

							// Each object overwrites BackgroundObject.user, so when several arrive
							// the last one is kept.
							foreach (JObject jsonObject in json) {
								epass.svc.BackgroundObject.user = UserFactory.getObject(jsonObject);
							}

							// Removes this login from the shared list of logins still in
							// enrollment.
							if (Global.userTemporaryEnrollList != null && Global.userTemporaryEnrollList.Count > 0) {
								for (int i = 0; i < Global.userTemporaryEnrollList.Count; i++) {
									// Case-blind, as LoginPage matches this list.
									if (Global.userTemporaryEnrollList [i].ToLower ().Equals (login.ToLower ())) {
										Global.userTemporaryEnrollList.RemoveAt (i);
									}
								}
							}

							// Not awaited, so the button is enabled again while the next page
							// opens.
							Navigation.PushModalAsync(new SetPasswordAndSendMailPage(tool, true, false));
                        }
					}
				}
				catch (Exception)
				{
					// Covers network errors, the 60-second timeout and a body that is not a JSON
					// array of objects.
					DisplayAlert("AVISO", "Ocurrió un error, reintente más tarde", "OK");
				}
			}
			BtnContinue.IsEnabled=true;
		}
		
		/// <summary>
		/// Asks before leaving, with wording that depends on the host; on OK, MainPage is pushed
		/// modally, and cancel leaves this page as it is.
		/// </summary>
		protected async void ExitClicked(object sender, EventArgs args) {
			bool isLogout = false;
			if(Global.ipPrefix.Contains("midenex")) {
				isLogout = await DisplayAlert("Cerrar sesión", "¿Desea cerrar su sesión?", "OK", "cancel");
			} else {
				isLogout = await DisplayAlert("Mensaje", "Esta por desloguearse, ¿está seguro que desea hacerlo?", "OK", "cancel");
			}
			if(isLogout){
				await Navigation.PushModalAsync(new MainPage());
			}
		}

	}
}
