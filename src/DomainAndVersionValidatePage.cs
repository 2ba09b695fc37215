/*
 * Lets the user enter a client name, turns it into a web service base address saved in
 * DomainData.txt in the personal folder, and checks the server's version against the app's before
 * opening the next page. On appearing, ValidateDomainDataInFile reads a saved address and goes
 * straight to ValidateVersion, or shows the entry grid if no file exists. Button_Clicked either
 * re-checks the version, when the file exists and the typed client matches Global.domain, or runs
 * ValidateDomain, which rewrites the file and then calls ValidateVersion. Other pages share state
 * with this one through the Global fields.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace epass {
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class DomainAndVersionValidatePage : ContentPage {
		bool userFileExists;
		string userFilename;
		/// <summary>
		/// Set true only by ValidateDomainDataInFile after it reads the saved address;
		/// Button_Clicked uses it to choose between re-checking the version and resolving the
		/// domain again.
		/// </summary>
		bool domainFileExists;
		string domainFilename;

		public DomainAndVersionValidatePage () {
			InitializeComponent ();
			NavigationPage.SetHasBackButton (this, false);
			NavigationPage.SetHasNavigationBar (this, false);
		}

		protected override void OnAppearing () {
			userClient.IsVisible = true;
			// The call is not awaited, so OnAppearing returns while the file check and any version
			// request are still running.
			ValidateDomainDataInFile ();
		}

		void Button_Clicked (object sender, EventArgs e) {
			actInd.IsRunning = true;
			userClient.IsEnabled = false;
			BtnContinue.IsEnabled = false;
			// After a version match for a logged-in user, ValidateVersion reads this value and
			// opens MainPage.
			Global.page = "main";
			// For demo in any case, the login page is pushed at once, and the domain checks below
			// still run.
			if (userClient.Text != null && userClient.Text.Trim ().ToLower ().Equals ("demo")) {
				Global.auxClientApple = "demo";
				Device.BeginInvokeOnMainThread (() => {
					Navigation.PushModalAsync (new LoginPage ("Directorio Activo", false));
				});
			} else {
				Global.auxClientApple = "";
			}
			if (string.IsNullOrWhiteSpace (userClient.Text)) {
				DisplayAlert ("POR FAVOR INGRESE CLIENTE", "CAMPO DE CLIENTE VACIO", "OK");
				actInd.IsRunning = false;
			} else if (!domainFileExists) {
				// If the text is "Demo", it is stored as "demo"; other names are stored trimmed
				// with their case kept, and ValidateDomain lowercases the name again when it picks
				// the address.
				if (!userClient.Text.ToLower ().Equals ("demo")) {
					Global.domain = userClient.Text.Trim ();
				} else {
					Global.domain = "demo";
				}
				ValidateDomain ();
			} else {
				string client = userClient.Text.Trim ();
				// The comparison is case-sensitive, so the saved address is reused only when the
				// trimmed text exactly equals Global.domain.
				if (client.Equals (Global.domain)) {
					ValidateVersion ();
				} else {
					if (!userClient.Text.ToLower ().Equals ("demo")) {
						Global.domain = userClient.Text.Trim ();
					} else {
						Global.domain = "demo";
					}
					ValidateDomain ();
				}
			}
			// These lines run once the unawaited calls hand back their tasks, which can happen
			// before the request finishes.
			userClient.IsEnabled = true;
			BtnContinue.IsEnabled = true;
		}

		/// <summary>
		/// Maps demo to the demo server and any other client to the customer server, then stores
		/// the address as the first line, which ValidateDomainDataInFile reads back.
		/// </summary>
		async Task ValidateDomain () {
			if (Global.domain.ToLower ().Equals ("demo")) {
				Global.ipPrefix = "http://demo-server.example:8080/ePass3/webService";
			} else {
				Global.ipPrefix = "https://epass.customer.example/ePass3/webService";
			}
			// Opening with append false creates or truncates the file before it is deleted, so the
			// next writer starts a new file.
			using (new StreamWriter (domainFilename, false)) {
				File.Delete (domainFilename);
			}
			using (StreamWriter writer = new StreamWriter (domainFilename, false)) {
				writer.WriteLine (Global.ipPrefix);
			}
			ValidateVersion ();
		}

		async Task ValidateVersion () {
			HttpRequestMessage request = new HttpRequestMessage ();
			request.RequestUri = new Uri (Global.ipPrefix + "/version/index.jsp");
			request.Method = HttpMethod.Post;
			request.Headers.Add ("Accept", "text/plain");
			Console.WriteLine ("Request:" + request.RequestUri.ToString ());
			HttpClient client = new HttpClient (new HttpClientHandler ());
			client.Timeout = TimeSpan.FromSeconds (60);
			HttpResponseMessage response;
			try {
				// Any failure, including the 60-second timeout, ends with an alert and no
				// navigation.
				response = await client.SendAsync (request);
			} catch (Exception) {
				actInd.IsRunning = false;
				DisplayAlert ("AVISO", "Ocurrió un error, reintente más tarde", "OK");
				return;
			}
			actInd.IsRunning = false;
			// Any status other than OK returns without an alert.
			if (response.StatusCode.ToString () != HttpStatusCode.OK.ToString ())
				return;

			string result = await response.Content.ReadAsStringAsync ();
			// A body that contains the text null anywhere is taken to mean mobile access is not
			// set up.
			if (result.Contains ("null")) {
				DisplayAlert ("ERROR DE CONFIGURACION", "ACCESO MOBILE NO IMPLEMENTADO", "OK");
				return;
			}

			// The brackets let a single-object body such as {"response":"x"} parse as a one-item
			// array.
			JArray items = JArray.Parse ("[" + result + "]");
			foreach (JObject item in items) {
				string version = item.GetValue ("response").ToString ();
				Console.WriteLine ("RESPUESTA: " + version);
				// On a match, a logged-in user goes to the page named by Global.page with
				// Global.tool; with no user, only the page name login leads to LoginPage.
				if (!version.Equals (Global.version)) {
					DisplayAlert ("ERROR DE VERSION", "Actualice la app a la version mas reciente de la tienda", "OK");
				} else if (svc.BackgroundObject.user != null) {
					if (Global.page != null && Global.page.Length > 0 && Global.tool != null && Global.tool.Length > 0) {
						if (Global.page.Equals ("sendmail")) {
							Device.BeginInvokeOnMainThread (() => { Navigation.PushModalAsync (new SendMailPage (Global.tool)); });
						} else if (Global.page.Equals ("setpasswordandsendmail")) {
							Device.BeginInvokeOnMainThread (() => { Navigation.PushModalAsync (new SetPasswordAndSendMailPage (Global.tool, false, false)); });
						} else if (Global.page.Equals ("setpassword")) {
							Device.BeginInvokeOnMainThread (() => { Navigation.PushModalAsync (new SetPasswordPage (Global.tool)); });
						} else if (Global.page.Equals ("index")) {
							Device.BeginInvokeOnMainThread (() => { Navigation.PushModalAsync (new IndexPage (Global.tool, null, null)); });
						} else if (Global.page.Equals ("main")) {
							Device.BeginInvokeOnMainThread (() => { Navigation.PushModalAsync (new MainPage ()); });
						}
					} else {
						// When the page name or tool is empty, MainPage is pushed directly.
						Navigation.PushModalAsync (new MainPage ());
					}
				} else if (Global.page.Equals ("login")) {
					// Pushed only when no page stands above this one: the demo has already opened its login.
					Device.BeginInvokeOnMainThread (() => { if (Navigation.ModalStack.Count == 0) Navigation.PushModalAsync (new LoginPage (Global.tool, false)); });
				} else {
					Navigation.PushModalAsync (new MainPage ());
				}
			}
		}

		/// <summary>
		/// Reads only two lines: the address goes into Global.ipPrefix, and the second line is only
		/// logged. A read error is rethrown wrapped, so ValidateVersion does not run.
		/// </summary>
		async Task ValidateDomainDataInFile () {
			string folder = Environment.GetFolderPath (Environment.SpecialFolder.Personal);
			domainFilename = Path.Combine (folder, "DomainData.txt");
			if (File.Exists (domainFilename)) {
				try {
					using (StreamReader reader = new StreamReader (domainFilename)) {
						string domain = reader.ReadLine ();
						Console.WriteLine ("Domain:" + domain);
						Global.ipPrefix = domain;
						string image = reader.ReadLine ();
						Console.WriteLine ("Image:" + image);
						domainFileExists = true;
						reader.Close ();
					}
				} catch (Exception ex) {
					Console.WriteLine ("Error Processing File Open");
					throw new Exception (string.Format ("An error ocurred while executing the data import: {0}", ex.Message), ex);
				}
				ValidateVersion ();
			} else {
				// With no saved address, the form is shown so the user can type a client.
				gridMainPage.IsVisible = true;
			}
			Console.WriteLine ("I'm Here");
		}

		/// <summary>
		/// Copies the first line of LoginData.txt into Global.loginDomainInFile and the client
		/// field; if the file is missing, nothing changes.
		/// </summary>
		async Task ValidateUserDataInFile () {
			string folder = Environment.GetFolderPath (Environment.SpecialFolder.Personal);
			userFilename = Path.Combine (folder, "LoginData.txt");
			if (File.Exists (userFilename)) {
				try {
					using (StreamReader reader = new StreamReader (userFilename)) {
						string domain = reader.ReadLine ();
						Global.loginDomainInFile = domain;
						userClient.Text = Global.loginDomainInFile;
						Console.WriteLine ("Domain:" + domain);
						reader.Close ();
					}
				} catch (Exception ex) {
					Console.WriteLine ("Error Processing File Open");
					throw new Exception (string.Format ("An error ocurred while executing the data import: {0}", ex.Message), ex);
				}
			}
			Console.WriteLine ("I'm Here");
		}
	}
}
