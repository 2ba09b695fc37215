using System.Linq;
using Xamarin.Forms;
using Xunit;

namespace epass.Tests
{
    public class EnrolTests : ServiceTest
    {
        [Theory]
        [InlineData("rmunoz", typeof(EnrollSetEmail))]
        [InlineData("mgomez", typeof(EnrollSetQuestion))]
        public void TheCurrentPasswordLeadsToTheEmailOrTheQuestions(string login, System.Type next)
        {
            Login(login);

            Do("EntryPassword Clave2024!", "BtnContinue");

            Assert.IsType(next, Top);
        }

        [Theory]
        [InlineData("mgomez", "otra", "CONTRASEÑA INCORRECTA")]
        [InlineData("tlopez", "Clave2024!", "EL USUARIO SE ENCUENTRA BLOQUEADO")]
        public void AWrongPasswordOrALockedUserIsStopped(string login, string password, string message)
        {
            Login(login);

            Do("EntryPassword " + password, "BtnContinue");

            Assert.Equal(message, LastAlert.Message);
            Assert.IsType<EnrollSetPassword>(Top);
        }

        [Fact]
        public void APasswordCheckOutOfReachIsToldAndCanBeSentAgain()
        {
            Login("mgomez");
            service.Dispose();

            Do("EntryPassword Clave2024!", "BtnContinue");

            AssertToldAndOfferedAgain(typeof(EnrollSetPassword), "BtnContinue");
        }

        [Fact]
        public void AnAddressOfTheCompanyIsRefusedAndAnotherStored()
        {
            Login("rmunoz");
            Do("EntryPassword Clave2024!", "BtnContinue");

            Do("EntryEmail raul@midenex.cl", "BtnContinue");
            Assert.Equal("CORREO NO VÁLIDO", LastAlert.Message);

            Do("EntryEmail raul@correo.example", "BtnContinue");
            Assert.IsType<EnrollSetQuestion>(Top);
            Assert.Equal("raul@correo.example", User("rmunoz").Email);
        }

        [Fact]
        public void AnAddressThatCannotBeSentIsToldAndCanBeSentAgain()
        {
            Login("rmunoz");
            Do("EntryPassword Clave2024!", "BtnContinue");
            service.Dispose();

            Do("EntryEmail raul@correo.example", "BtnContinue");

            AssertToldAndOfferedAgain(typeof(EnrollSetEmail), "BtnContinue");
        }

        [Fact]
        public void TheCatalogueFillsThePickersAndAQuestionTakenTwiceIsRefused()
        {
            Login("mgomez");
            Do("EntryPassword Clave2024!", "BtnContinue");
            string[] expected = new[] { "Seleccione una opción" }.Concat(service.Data.Questions).ToArray();
            foreach (string picker in new[] { "PickerQuestion1", "PickerQuestion2", "PickerQuestion3" })
            {
                Assert.Equal(expected, ((Picker)Host.ConsoleHost.Find(Top, picker)).Items);
            }

            Do("PickerQuestion1 En que ciudad naciste?", "PickerQuestion2 En que ciudad naciste?");

            Assert.Equal("ERROR DE PREGUNTA", LastAlert.Title);
            Assert.Equal(0, ((Picker)Host.ConsoleHost.Find(Top, "PickerQuestion2")).SelectedIndex);
        }

        [Fact]
        public void WithoutTheCatalogueNoQuestionsCanBeSent()
        {
            OpenLogin();
            service.Dispose();

            host.App.MainPage.Navigation.PushModalAsync(new EnrollSetQuestion("Directorio Activo", "mgomez"));
            Do("");

            AssertAlert("AVISO");
            Assert.False(Top.FindByName<Button>("BtnContinue").IsEnabled);
        }

        [Fact]
        public void ThreeAnsweredQuestionsEnrolTheUserAndProveItAtOnce()
        {
            Login("MGomez");
            Do("EntryPassword Clave2024!", "BtnContinue");

            Do("PickerQuestion1 En que ciudad naciste?", "Answer1 Temuco",
                "PickerQuestion2 Cual es tu comida preferida?", "Answer2 Cazuela",
                "PickerQuestion3 Cual fue el nombre de tu primera mascota?", "Answer3 Cachupin",
                "BtnContinue");

            Assert.IsType<SetPasswordAndSendMailPage>(Top);
            // LoginTests shows the login added to this list for a user without questions; a
            // finished enrolment takes it off again.
            Assert.Empty(Global.userTemporaryEnrollList);
            Do("BtnSecretQuestions");
            // Lower-case answers still pass because answers are upper-cased before they are hashed
            // and compared.
            Answer("temuco", "cazuela", "cachupin");
            Assert.IsType<IndexPage>(Top);
        }

        [Fact]
        public void QuestionsThatCannotBeSentAreToldAndCanBeSentAgain()
        {
            Login("mgomez");
            Do("EntryPassword Clave2024!", "BtnContinue");
            service.Dispose();

            Do("PickerQuestion1 En que ciudad naciste?", "Answer1 Temuco",
                "PickerQuestion2 Cual es tu comida preferida?", "Answer2 Cazuela",
                "PickerQuestion3 Cual fue el nombre de tu primera mascota?", "Answer3 Cachupin",
                "BtnContinue");

            AssertToldAndOfferedAgain(typeof(EnrollSetQuestion), "BtnContinue");
        }
    }
}
