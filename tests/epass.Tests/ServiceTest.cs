using System;
using System.IO;
using System.Net;
using System.Net.Http;
using epass.Service;
using Xamarin.Forms;
using Xunit;

namespace epass.Tests
{
    /// <summary>
    /// A test against the web service stand-in, started in-process on a free port.
    /// </summary>
    public abstract class ServiceTest : AppTest, IDisposable
    {
        protected readonly ServiceStandIn service = new ServiceStandIn(Path.Combine(AppContext.BaseDirectory, "data.json"));
        readonly IWebProxy proxy = HttpClient.DefaultProxy;

        protected ServiceTest()
        {
            service.Start(0);
        }

        public void Dispose()
        {
            HttpClient.DefaultProxy = proxy;
            service.Dispose();
        }

        /// <summary>DomainData.txt names the stand-in, as a start after the first run finds it.</summary>
        protected void NameTheService()
        {
            File.WriteAllText(Path.Combine(home, "DomainData.txt"), service.Address + "\n");
        }

        /// <summary>
        /// Starts the app on the login page of the tool. The company is the one the first run
        /// named; a start from DomainData.txt leaves Global at its first value, the demo client.
        /// </summary>
        protected void OpenLogin(string tool = "Directorio Activo")
        {
            NameTheService();
            Global.auxClientApple = "";
            Start();
            Do("PickerTool " + tool, "BtnContinue");
            Assert.IsType<LoginPage>(Top);
        }

        protected void Login(string login)
        {
            OpenLogin();
            Do("EntryLogin " + login, "BtnContinue");
        }

        /// <summary>Logs in and proves the user by the secret questions.</summary>
        protected void OpenIndex(string login, params string[] answers)
        {
            Login(login);
            Do("BtnSecretQuestions");
            Answer(answers);
            Assert.IsType<IndexPage>(Top);
        }

        protected void Answer(params string[] answers)
        {
            for (int i = 0; i < answers.Length; i++)
            {
                Do("Answer" + (i + 1) + " " + answers[i]);
            }
            Do("BtnContinue");
        }

        /// <summary>A request that could not reach the service was told, and the page's button sends again.</summary>
        protected void AssertToldAndOfferedAgain(Type page, string button)
        {
            AssertAlert("AVISO");
            Assert.IsType(page, Top);
            Assert.True(Top.FindByName<Button>(button).IsEnabled);
        }

        protected ServiceUser User(string login) => service.Data.Users.Find(user => user.Login == login);
    }
}
