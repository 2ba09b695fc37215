using System.Collections.Generic;
using Xamarin.Forms;
using Xunit;

namespace epass.Tests
{
    public class MainPageTests : ServiceTest
    {
        [Fact]
        public void TheServedToolsAreOfferedAndTheChosenOneOpensItsLogin()
        {
            // The service must be named before Start, because the start page validates it at once.
            NameTheService();
            Start();
            Assert.Equal(new[] { "Directorio Activo", "Correo" }, Top.FindByName<Picker>("PickerTool").Items);

            Do("PickerTool Correo", "BtnContinue");

            Assert.IsType<LoginPage>(Top);
            Assert.Equal("Correo", Top.FindByName<Label>("ToolName").Text);
        }

        [Fact]
        public void ASingleToolOpensItsLoginAtOnce()
        {
            // Set before Start. With one tool, the choice is skipped.
            service.Data.Tools = new List<string> { "Correo" };
            NameTheService();

            Start();

            Assert.IsType<LoginPage>(Top);
            Assert.Equal("Correo", Top.FindByName<Label>("ToolName").Text);
        }

        [Fact]
        public void AToolListOutOfReachIsToldAndTheChoiceStillShown()
        {
            Login("jperez");
            service.Dispose();

            // Leaving reloads the tool list. Its failure is alerted while the choice grid stays
            // visible.
            Do("exit", "ok");

            Assert.IsType<MainPage>(Top);
            AssertAlert("AVISO");
            Assert.True(Top.FindByName<Grid>("gridMainPage").IsVisible);
        }
    }
}
