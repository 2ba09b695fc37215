/*
 * Asks the signed-in user up to three security questions before opening a tool, reading the
 * questions and stored answers from the shared svc.BackgroundObject.user. The constructor fills
 * the question labels and chains the Enter key from one answer field to the next. ButtonClicked
 * runs validateQuestions, which uppercases each typed answer, hashes it with svc.MD5.getMD5 and
 * compares it with the stored Answer. On success it pushes IndexPage, and ExitClicked asks for
 * confirmation before pushing MainPage.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace epass.xaml_large
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AuthorizatePageLarge : ContentPage
    {
        /// <summary>
        /// Holds the tool item given to the constructor so that ButtonClicked can pass it on to
        /// IndexPage.
        /// </summary>
        private String toolString = "";

        public AuthorizatePageLarge(String toolItem, String login, String userName)
        {
            InitializeComponent();

            toolString = toolItem;
            toolNameAP.Text = toolString;
            // Appends to the label's existing text, so login "ana01" with name "Ana" adds "Ana
            // (ana01)".
            userNameAP.Text += userName + " (" + login + ")";

            //preguntas
            int i = 0;
            // If the user or the question list is null, the labels keep whatever text the XAML
            // gave them.
            if(svc.BackgroundObject.user != null && svc.BackgroundObject.user.QuestionList != null)
            {
                // Only indices 0 to 2 have labels, so questions after the third are ignored, and a
                // null entry leaves its label unchanged.
                for (i = 0; i < svc.BackgroundObject.user.QuestionList.Count; i++)
                {
                    if (svc.BackgroundObject.user.QuestionList[i] != null)
                    {
                        if (i == 0)
                        {
                            question1.Text = svc.BackgroundObject.user.QuestionList[i].Question;
                        }
                        if (i == 1)
                        {
                            question2.Text = svc.BackgroundObject.user.QuestionList[i].Question;
                        }
                        if (i == 2)
                        {
                            question3.Text = svc.BackgroundObject.user.QuestionList[i].Question;
                        }
                    }
                }
            }

            // Enter in the first answer moves focus to the second; the third answer has no
            // Completed handler.
            Answer1.Completed += (object sender, EventArgs e) =>
               {
                   Answer2.Focus();
               };

            Answer2.Completed += (object sender, EventArgs e) =>
            {
                Answer3.Focus();
            };
        }

        /// <summary>
        /// Método para validar las preguntas de seguridad del usuario
        /// </summary>
        /// <returns>bool</returns>
        private bool validateQuestions()
        {
            // Returns true without checking anything when the user or the question list is null or
            // the list is empty. In the same way, only the first three non-null questions are ever
            // checked.
            int i = 0;
            bool valid = true;
            if (svc.BackgroundObject.user != null && svc.BackgroundObject.user.QuestionList != null)
            {
                for (i = 0; i < svc.BackgroundObject.user.QuestionList.Count; i++)
                {
                    if (svc.BackgroundObject.user.QuestionList[i] != null)
                    {
                        if (i == 0)
                        {
                            // An empty answer shows a required-field alert and returns false
                            // straight away, skipping the general failure alert below.
                            if (!Answer1.Equals("") && !String.IsNullOrEmpty(Answer1.Text))
                            {
                                String answer = Answer1.Text;
                                // Uppercasing before hashing makes the match case-insensitive:
                                // "paris" and "Paris" both hash as "PARIS". So the stored Answer
                                // must be the hash of the uppercased text.
                                answer = svc.MD5.getMD5(answer.ToUpper());
                                if (!svc.BackgroundObject.user.QuestionList[i].Answer.Equals(answer))
                                {
                                    valid = false;
                                }
                            }
                            else
                            {
                                DisplayAlert("ERROR", "CAMPO OBLIGATORIO 'RESPUESTA 1'", "OK");
                                return false;
                            }
                        }
                        if (i == 1)
                        {
                            // Once an earlier answer has failed, later answers are not checked, so
                            // an empty later field gets no required-field alert.
                            if (valid)
                            {
                                if (!Answer2.Equals("") && !String.IsNullOrEmpty(Answer2.Text))
                                {
                                    String answer = Answer2.Text;
                                    answer = svc.MD5.getMD5(answer.ToUpper());
                                    if (!svc.BackgroundObject.user.QuestionList[i].Answer.Equals(answer))
                                    {
                                        valid = false;
                                    }
                                }
                                else
                                {
                                    DisplayAlert("ERROR", "CAMPO OBLIGATORIO 'RESPUESTA 2'", "OK");
                                    return false;
                                }
                            }
                        }
                        if (i == 2)
                        {
                            if (valid)
                            {
                                if (!Answer3.Equals("") && !String.IsNullOrEmpty(Answer3.Text))
                                {
                                    String answer = Answer3.Text; 
                                    answer = svc.MD5.getMD5(answer.ToUpper());
                                    if (!svc.BackgroundObject.user.QuestionList[i].Answer.Equals(answer))
                                    {
                                        valid = false;
                                    }
                                }
                                else
                                {
                                    DisplayAlert("ERROR", "CAMPO OBLIGATORIO 'RESPUESTA 3'", "OK");
                                    return false;
                                }
                            }
                        }
                    }
                }
            }
            // Any mismatch gives one general alert that does not say which answer was wrong.
            if (valid)
            {
                return true;
            }
            else
            {
                DisplayAlert("ERROR", "AUTENTICACIÓN INCORRECTA", "OK");
                return false;
            }
        }

		/// <summary>
		/// Evento del botón continuar
		/// </summary>
        void ButtonClicked(object sender, EventArgs args)
        {
            // Navigation needs both a valid result and a non-null user. The login and name passed
            // on are read again from the shared user, not taken from the constructor arguments.
            bool isValid = validateQuestions();
            if (isValid)
			{
                if(svc.BackgroundObject.user != null)
                {
                    Navigation.PushAsync(new IndexPage(toolString, svc.BackgroundObject.user.Login, svc.BackgroundObject.user.Name));
                }
					
			}
        }

		protected async void ExitClicked(object sender, EventArgs args)
		{
			// Resolves to true when the user taps "OK" and to false on "cancel".
			bool answer = await DisplayAlert("Mensaje", "Esta por desloguearse, ¿está seguro que desea hacerlo?", "OK", "cancel");
			// Pushes MainPage onto the current navigation stack rather than popping back to it.
			if(answer) await Navigation.PushAsync(new MainPage());
		}
    }
}
