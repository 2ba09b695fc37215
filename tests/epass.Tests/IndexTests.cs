using Xunit;

namespace epass.Tests
{
    public class IndexTests : ServiceTest
    {
        [Fact]
        public void UnlockUnlocksTheAccountAndGoesBackToTheIndex()
        {
            OpenIndex("lrojas", "Talca", "Verde", "Rosa");

            Do("BtnUnlock");

            Assert.IsType<UnlockPage>(Top);
            AssertText("La cuenta fue desbloqueada correctamente.");
            Assert.False(User("lrojas").Locked);
            Do("BtnContinueUP");
            Assert.IsType<IndexPage>(Top);
        }

        [Fact]
        public void MismatchedOrRefusedPasswordsAreNotSet()
        {
            OpenIndex("jperez", "Azul", "Empanadas", "Firulais");
            Do("BtnChangePassword");

            Do("EntryPassword1 NuevaClave1", "EntryPassword2 NuevaClave2", "BtnResetPassword");
            Assert.Equal("Las contraseñas no coinciden.", LastAlert.Message);
            Do("EntryPassword1 corta", "EntryPassword2 corta", "BtnResetPassword");
            Assert.StartsWith("Se recomienda chequear los requerimientos", LastAlert.Message);

            Assert.IsType<ChangePasswordPage>(Top);
            Assert.Equal("Clave2024!", User("jperez").Password);
        }

        [Fact]
        public void AGoodPasswordIsSetAndShownWithATicket()
        {
            OpenIndex("jperez", "Azul", "Empanadas", "Firulais");
            Do("BtnChangePassword");

            Do("EntryPassword1 Nueva-1Clave", "EntryPassword2 Nueva-1Clave", "BtnResetPassword");

            Assert.IsType<ResetPasswordPage>(Top);
            AssertText("La contraseña fue modificada correctamente.\nNueva-1Clave\nTicket: 1000");
            Assert.Equal("Nueva-1Clave", User("jperez").Password);
            Do("BtnContinueRP");
            Assert.IsType<IndexPage>(Top);
        }

        [Theory]
        [InlineData(typeof(IndexPage), "BtnUnlock", "BtnUnlock")]
        [InlineData(typeof(ChangePasswordPage), "BtnResetPassword", "BtnChangePassword", "EntryPassword1 NuevaClave1", "EntryPassword2 NuevaClave1", "BtnResetPassword")]
        public void AServiceOutOfReachIsToldAndTheStepOfferedAgain(System.Type page, string button, params string[] commands)
        {
            OpenIndex("jperez", "Azul", "Empanadas", "Firulais");
            service.Dispose();

            Do(commands);

            AssertToldAndOfferedAgain(page, button);
        }

        [Fact]
        public void TheConfirmedExitOpensTheToolChoice()
        {
            OpenIndex("jperez", "Azul", "Empanadas", "Firulais");
            Do("BtnChangePassword");

            Do("exit");
            Assert.Equal("Esta por desloguearse, ¿está seguro que desea hacerlo?", LastAlert.Message);
            // ok accepts the logout alert.
            Do("ok");

            Assert.IsType<MainPage>(Top);
        }
    }
}
