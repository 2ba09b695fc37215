using epass.svc;
using Xunit;

namespace epass.Tests
{
    public class LoginTests : ServiceTest
    {
        [Fact]
        public void AnEnrolledUserIsOfferedTheProofs()
        {
            Login("jperez");

            Assert.IsType<SetPasswordAndSendMailPage>(Top);
            Assert.Equal("jperez", BackgroundObject.user.Login);
            Assert.Equal("Juan Perez", BackgroundObject.user.Name);
            // Answers are held as the MD5 of the upper-cased text, so "Azul" is stored as
            // MD5("AZUL").
            Assert.Equal(MD5.getMD5("AZUL"), BackgroundObject.user.QuestionList[0].Answer);
        }

        /// <summary>
        /// An unknown login and a disabled one give different alerts, and both stay on the login
        /// page.
        /// </summary>
        [Theory]
        [InlineData("nadie", "AVISO")]
        [InlineData("pdiaz", "ERROR DE USUARIO")]
        public void AnUnknownOrDisabledUserIsStopped(string login, string alert)
        {
            Login(login);

            AssertAlert(alert);
            Assert.IsType<LoginPage>(Top);
        }

        [Fact]
        public void AServiceOutOfReachIsToldAndTheLoginOfferedAgain()
        {
            OpenLogin();
            service.Dispose();

            Do("EntryLogin jperez", "BtnContinue");

            AssertToldAndOfferedAgain(typeof(LoginPage), "BtnContinue");
        }

        [Fact]
        public void AUserWithoutQuestionsIsSentToEnrol()
        {
            Login("mgomez");

            Assert.IsType<EnrollSetPassword>(Top);
            // A user without questions is put on the enrol list, which AppTest empties before each
            // test.
            Assert.Contains("mgomez", Global.userTemporaryEnrollList);
        }
    }
}
