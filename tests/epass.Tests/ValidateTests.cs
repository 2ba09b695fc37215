/*
 * Checks each outcome of starting against a test service. A matching version opens MainPage, while
 * another version or none raises an alert and stays on validation. An unreachable service is
 * reported, a second start resumes the user on IndexPage, and entering a client saves its address
 * to DomainData.txt.
 */
using System.IO;
using System.Net;
using System.Net.Http;
using Xunit;

namespace epass.Tests
{
    public class ValidateTests : ServiceTest
    {
        [Fact]
        public void AStartNamingTheServiceOpensTheToolChoice()
        {
            NameTheService();

            Start();

            Assert.IsType<MainPage>(Top);
        }

        [Theory]
        [InlineData("2.00", "ERROR DE VERSION")]
        [InlineData(null, "ERROR DE CONFIGURACION")]
        public void AServiceAtAnotherVersionOrNotConfiguredIsRefused(string version, string alert)
        {
            // A null version stands for an unconfigured service, which gets a different alert from
            // a mismatch.
            service.Data.Version = version;
            NameTheService();

            Start();

            AssertAlert(alert);
            Assert.IsType<DomainAndVersionValidatePage>(Top);
        }

        [Fact]
        public void AServiceOutOfReachIsTold()
        {
            NameTheService();
            // Disposing the service after it is named leaves nothing to answer when Start
            // validates.
            service.Dispose();

            Start();

            AssertAlert("AVISO");
            Assert.IsType<DomainAndVersionValidatePage>(Top);
        }

        [Fact]
        public void ASecondStartInTheSameProcessResumesTheProvedUserOnTheIndex()
        {
            OpenIndex("jperez", "Azul", "Empanadas", "Firulais");

            Start();

            Assert.IsType<IndexPage>(Top);
            AssertText("Usuario: Juan Perez (jperez)");
        }

        [Fact]
        public void TheFirstRunWritesTheCustomerAddress()
        {
            // DefaultProxy is process-wide, so every HttpClient created afterwards goes through
            // the test service's proxy port.
            HttpClient.DefaultProxy = new WebProxy("127.0.0.1", service.Proxy.Port);
            Start();

            Do("userClient acme", "BtnContinue");

            string[] lines = File.ReadAllLines(Path.Combine(home, "DomainData.txt"));
            Assert.Equal("https://epass.customer.example/ePass3/webService", lines[0]);
        }

        [Fact]
        public void TheDemoClientOpensTheLogin()
        {
            HttpClient.DefaultProxy = new WebProxy("127.0.0.1", service.Proxy.Port);
            Start();

            Do("userClient demo", "BtnContinue");

            Assert.IsType<LoginPage>(Top);
            AssertText("Directorio Activo");
            // Exactly one modal page is open, so the login was pushed modally only once.
            Assert.Single(host.App.MainPage.Navigation.ModalStack);
            string[] lines = File.ReadAllLines(Path.Combine(home, "DomainData.txt"));
            Assert.Equal("http://demo-server.example:8080/ePass3/webService", lines[0]);
        }
    }
}
