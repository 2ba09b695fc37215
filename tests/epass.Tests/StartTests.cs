/*
 * Checks which start page the app opens for each screen width, always inside a NavigationPage, and
 * that continuing with no client entered raises an alert.
 */
using Xamarin.Forms;
using Xunit;

namespace epass.Tests
{
    public class StartTests : AppTest
    {
        [Theory]
        [InlineData(360, typeof(DomainAndVersionValidatePage))]
        [InlineData(480, typeof(xaml_large.DomainAndVersionValidatePageLarge))]
        public void OpensTheStartPageForTheScreen(int width, System.Type expected)
        {
            // Height stays 640 in both cases, so only the width picks the layout.
            Start(width, 640);

            NavigationPage root = Assert.IsType<NavigationPage>(host.App.MainPage);
            Assert.IsType(expected, root.CurrentPage);
        }

        [Fact]
        public void ContinueWithoutACompanyAsksForOne()
        {
            Start();

            Do("BtnContinue");

            AssertAlert("POR FAVOR INGRESE CLIENTE");
        }
    }
}
