/*
 * Shows a page where a signed-in user answers up to three security questions before opening
 * IndexPage, and sets Global.page to "authorizate" while it is built. The constructor fills the
 * question labels either with fixed demo text or from svc.BackgroundObject.user.QuestionList. The
 * continue button runs ButtonClicked. In demo mode it compares the entries with fixed words, and
 * otherwise it calls ValidateQuestions, which compares each entry with the stored answer at the
 * same index. ExitClicked asks for confirmation and then pushes a new MainPage.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace epass
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AuthorizatePage : ContentPage
    {
        /// <summary>
        /// When true, answers are compared as upper-cased text, without passing them through
        /// svc.MD5.getMD5.
        /// </summary>
        private bool isEnroll;
        private bool isLockuser;
        /// <summary>
        /// Tool name shown in the header and passed on to IndexPage on success.
        /// </summary>
        private string toolString = "";

        public AuthorizatePage(string toolItem, string login, string userName, bool enroll, bool lockUser)
        {
            InitializeComponent();
            Global.page = "authorizate";
            NavigationPage.SetHasBackButton(this, false);
            NavigationPage.SetHasNavigationBar(this, false);
            isLockuser = lockUser;
            isEnroll = enroll;
            toolString = toolItem;
            toolNameAP.Text = toolString;
            // Appends to the label's existing XAML text, so that text acts as a prefix, e.g.
            // prefix + "Name (login)".
            userNameAP.Text = userNameAP.Text + userName + " (" + login + ")";

            // Demo mode holds when Global.auxClientApple equals "demo" in any case and
            // Global.ipPrefix, lower-cased, lacks the given substring.
            if (Global.auxClientApple.ToLower().Equals("demo") && !Global.ipPrefix.ToLower().Contains("midenex"))
            {
                question1.Text = "Cual es tu color preferido?";
                question2.Text = "Cual es tu comida preferida?";
                question3.Text = "Cual fue el nombre de tu primera mascota?";
            }
            else if (svc.BackgroundObject.user != null && svc.BackgroundObject.user.QuestionList != null)
            {
                var questions = svc.BackgroundObject.user.QuestionList;
                // Only indexes 0 to 2 reach a label. Null entries and any further questions are
                // skipped, leaving those labels with their XAML text.
                for (int i = 0; i < questions.Count; i++)
                {
                    if (questions[i] == null)
                    {
                        continue;
                    }
                    if (i == 0)
                    {
                        question1.Text = questions[i].Question;
                    }
                    if (i == 1)
                    {
                        question2.Text = questions[i].Question;
                    }
                    if (i == 2)
                    {
                        question3.Text = questions[i].Question;
                    }
                }
            }

            Answer1.Text = string.Empty;
            Answer2.Text = string.Empty;
            Answer3.Text = string.Empty;

            // Enter moves focus forward. Answer3 has no Completed handler, so submitting needs the
            // button.
            Answer1.Completed += (sender, e) => Answer2.Focus();
            Answer2.Completed += (sender, e) => Answer3.Focus();

            if (Global.auxClientApple.ToLower().Equals("demo") && !Global.ipPrefix.ToLower().Contains("midenex"))
            {
                logo.IsVisible = false;
            }
        }

        private static bool HasAnswer(Entry entry)
        {
            return entry != null && !string.IsNullOrEmpty(entry.Text);
        }

        /// <summary>
        /// Locks all three entries and the continue button together.
        /// </summary>
        private void SetInputEnabled(bool enabled)
        {
            Answer1.IsEnabled = enabled;
            Answer2.IsEnabled = enabled;
            Answer3.IsEnabled = enabled;
            BtnContinue.IsEnabled = enabled;
        }

        private bool ValidateQuestions()
        {
            bool valid = true;
            // Every return path below re-enables the inputs before returning.
            SetInputEnabled(false);

            var user = svc.BackgroundObject.user;
            if (user != null && user.QuestionList != null)
            {
                Entry[] answers = { Answer1, Answer2, Answer3 };
                for (int i = 0; i < user.QuestionList.Count; i++)
                {
                    // After the first mismatch, later questions are skipped. Questions past the
                    // third entry are ignored, and a null question does not require its entry in
                    // this loop.
                    if (user.QuestionList[i] == null || i >= answers.Length || !valid)
                    {
                        continue;
                    }

                    Entry answer = answers[i];
                    // A blank entry for a non-null question returns at once, before any later
                    // question is checked.
                    if (!HasAnswer(answer))
                    {
                        SetInputEnabled(true);
                        DisplayAlert("ERROR", "CAMPO OBLIGATORIO 'RESPUESTA " + (i + 1) + "'", "OK");
                        return false;
                    }

                    // Upper-casing makes a match independent of the case typed. For example,
                    // "Blue" becomes "BLUE", and outside enrollment getMD5("BLUE") is what is
                    // compared.
                    string given = answer.Text.ToUpper();
                    if (!isEnroll)
                    {
                        given = svc.MD5.getMD5(given);
                    }
                    if (!user.QuestionList[i].Answer.Equals(given))
                    {
                        valid = false;
                    }
                }
            }

            // If there is no user or question list, nothing was compared, so valid is still true
            // and the method returns true.
            SetInputEnabled(true);
            if (valid)
            {
                return true;
            }

            // After a mismatch, blank entries are reported first. For example, with answer 1 wrong
            // and answer 3 empty, the alert names 'RESPUESTA 3' rather than the generic error.
            if (!HasAnswer(Answer1))
            {
                DisplayAlert("ERROR", "CAMPO OBLIGATORIO 'RESPUESTA 1'", "OK");
                return false;
            }
            if (!HasAnswer(Answer2))
            {
                DisplayAlert("ERROR", "CAMPO OBLIGATORIO 'RESPUESTA 2'", "OK");
                return false;
            }
            if (!HasAnswer(Answer3))
            {
                DisplayAlert("ERROR", "CAMPO OBLIGATORIO 'RESPUESTA 3'", "OK");
                return false;
            }
            DisplayAlert("ERROR", "AUTENTICACIÓN INCORRECTA", "OK");
            return false;
        }

        private void ButtonClicked(object sender, EventArgs args)
        {
            // The demo branch compares the entries lower-cased with fixed words. A mismatch shows
            // no alert and leaves the page as it is.
            if (Global.auxClientApple.ToLower().Equals("demo") && !Global.ipPrefix.ToLower().Contains("midenex"))
            {
                question1.Text = "Cual es tu color preferido?";
                question2.Text = "Cual es tu comida preferida?";
                question3.Text = "Cual fue el nombre de tu primera mascota?";
                string answer1 = Answer1.Text;
                string answer2 = Answer2.Text;
                string answer3 = Answer3.Text;
                if (!string.IsNullOrEmpty(answer1) && answer1.ToLower().Equals("rojo")
                    && !string.IsNullOrEmpty(answer2) && answer2.ToLower().Equals("pizza")
                    && !string.IsNullOrEmpty(answer3) && answer3.ToLower().Equals("et"))
                {
                    Navigation.PushModalAsync(new IndexPage("Directorio Activo", "Demo", "Demo Client"));
                }
            }
            else
            {
                // ValidateQuestions shows its own alerts. Navigation also needs a user, since
                // IndexPage takes its login and name.
                bool valid = ValidateQuestions();
                if (valid && svc.BackgroundObject.user != null)
                {
                    Navigation.PushModalAsync(new IndexPage(toolString, svc.BackgroundObject.user.Login, svc.BackgroundObject.user.Name));
                }
            }
        }

        protected async void ExitClicked(object sender, EventArgs args)
        {
            bool confirmed;
            // Unlike the demo checks, this Contains test is case-sensitive and only changes the
            // dialog wording.
            if (Global.ipPrefix.Contains("midenex"))
            {
                confirmed = await DisplayAlert("Mensaje", "Esta por desloguearse, ¿está seguro que desea hacerlo?", "OK", "cancel");
            }
            else
            {
                confirmed = await DisplayAlert("Cerrar sesión", "¿Desea cerrar su sesión?", "OK", "cancel");
            }
            if (confirmed)
            {
                // Runs only if the user picked "OK". The new MainPage is pushed modally on top of
                // this page.
                await Navigation.PushModalAsync(new MainPage());
            }
        }
    }
}
