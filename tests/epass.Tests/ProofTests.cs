using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using epass.Classes;
using epass.svc;
using Xamarin.Forms;
using Xunit;

namespace epass.Tests
{
    public class ProofTests : ServiceTest
    {
        [Fact]
        public void ThePasswordSentByMailProvesTheUser()
        {
            Login("jperez");
            Do("BtnPassword", "BtnSendMail");
            Assert.IsType<SetPasswordPage>(Top);

            Do("BtnContinue");
            Assert.Equal("CAMPO DE CONTRASEÑA VACÍO", LastAlert.Message);
            Do("EntryPassword otra", "BtnContinue");
            Assert.Equal("CONTRASEÑA INCORRECTA", LastAlert.Message);

            Assert.Equal("jperez@correo.example", service.Outbox[0].To);
            // validate.jsp accepts the mailed password once and then forgets it, so the first
            // Outbox entry proves the user.
            Do("EntryPassword " + service.Outbox[0].Password, "BtnContinue");
            Assert.IsType<IndexPage>(Top);
        }

        [Fact]
        public void TheRightAnswersProveTheUser()
        {
            // Answers in any case match, as answers are upper-cased before they are hashed and
            // compared.
            OpenIndex("jperez", "azul", "Empanadas", "FIRULAIS");

            AssertText("Usuario: Juan Perez (jperez)");
        }

        [Theory]
        [InlineData("Azul", "Empanadas", "Pelusa", "AUTENTICACIÓN INCORRECTA")]
        [InlineData("Azul", "", "Firulais", "CAMPO OBLIGATORIO 'RESPUESTA 2'")]
        public void AWrongOrMissingAnswerIsRefused(string answer1, string answer2, string answer3, string message)
        {
            Login("jperez");
            Do("BtnSecretQuestions");

            Answer(answer1, answer2, answer3);

            Assert.Equal(message, LastAlert.Message);
            Assert.IsType<AuthorizatePage>(Top);
        }

        [Theory]
        [InlineData(typeof(SendMailPage), "BtnSendMail", 1, "BtnPassword", "BtnSendMail")]
        [InlineData(typeof(SetPasswordPage), "BtnContinue", 2, "BtnPassword", "BtnSendMail", "EntryPassword otra", "BtnContinue")]
        public void AServiceOutOfReachIsToldAndTheStepOfferedAgain(System.Type page, string button, int before, params string[] commands)
        {
            Login("jperez");
            Do(commands.Take(before).ToArray());
            service.Dispose();

            Do(commands.Skip(before).ToArray());

            AssertToldAndOfferedAgain(page, button);
        }

        [Theory]
        [InlineData("BtnPassword")]
        [InlineData("BtnSecretQuestions")]
        public void TheDemoClientIsProvedByItsFixedAnswers(string proof)
        {
            HttpClient.DefaultProxy = new WebProxy("127.0.0.1", service.Proxy.Port);
            Start();
            Do("userClient demo ", "BtnContinue");
            Do("BtnContinue", proof);

            Answer("rojo", "pizza", "et");

            Assert.IsType<IndexPage>(Top);
        }

        [Fact]
        public void TheLargeQuestionsPageProvesTheUser()
        {
            BackgroundObject.user = new Models.User
            {
                Login = "jperez",
                Name = "Juan Perez",
                QuestionList = new List<UserQuestions>
                {
                    new UserQuestions { Question = "Cual es tu color preferido?", Answer = MD5.getMD5("AZUL") },
                    new UserQuestions { Question = "Cual es tu comida preferida?", Answer = MD5.getMD5("EMPANADAS") },
                },
            };
            Start(480, 640);
            host.App.MainPage.Navigation.PushAsync(new xaml_large.AuthorizatePageLarge("Directorio Activo", "jperez", "Juan Perez"));

            Answer("Azul", "Empanadas");

            Assert.IsType<IndexPage>(Top);
        }
    }
}
