// Stand-in for the ePass web service (a server that commands the company's directories and
// mail): every path and rule of shared/service.md, computed from its data and from what it is sent.
// /updatePassword/set.jsp takes its passwords and creds as a POST form, as ChangePasswordPage sends
// them.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace epass.Service
{
    public class ServiceStandIn : IDisposable
    {
        const string Root = "/ePass3/webService";
        readonly HttpListener listener = new HttpListener();
        readonly Dictionary<string, string> lastPasswordSent = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        int nextTicket = 1000;

        public ServiceData Data { get; }

        /// <summary>Every mail "sent": to whom, and the one-time password it carried.</summary>
        public List<(string To, string Password)> Outbox { get; } = new List<(string To, string Password)>();

        public int Port { get; private set; }

        public string Address => "http://127.0.0.1:" + Port + Root;

        /// <summary>The proxy in front of the same rules, once started.</summary>
        public ServiceProxy Proxy { get; private set; }

        public ServiceStandIn(string dataPath)
        {
            Data = JsonConvert.DeserializeObject<ServiceData>(File.ReadAllText(dataPath));
        }

        /// <summary>
        /// Listens on 127.0.0.1 at the port, and as a proxy at the proxy port; at a free one where
        /// a port is 0.
        /// </summary>
        public void Start(int port, int proxyPort = 0)
        {
            if (port == 0)
            {
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Port = port;
            listener.Prefixes.Add("http://127.0.0.1:" + port + Root + "/");
            listener.Start();
            Task.Run(Serve);
            Proxy = new ServiceProxy(this, proxyPort);
        }

        public void Dispose()
        {
            listener.Close();
            Proxy?.Dispose();
        }

        async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception) when (!listener.IsListening)
                {
                    return;
                }
                string form = new StreamReader(context.Request.InputStream).ReadToEnd();
                string reply = Reply(context.Request.HttpMethod, context.Request.Url, form, out int status);
                byte[] body = Encoding.UTF8.GetBytes(reply);
                context.Response.StatusCode = status;
                context.Response.ContentType = "text/plain; charset=utf-8";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        /// <summary>
        /// The reply to a request for that address (its host left aside) with that form, and its
        /// status; 404 for a path outside the service.
        /// </summary>
        internal string Reply(string method, Uri address, string form, out int status)
        {
            status = 200;
            if (!address.AbsolutePath.StartsWith(Root + "/"))
            {
                status = 404;
                return "";
            }
            lock (Data)
            {
                return Answer(method, address.AbsolutePath.Substring(Root.Length), HttpUtility.ParseQueryString(address.Query), HttpUtility.ParseQueryString(form), ref status);
            }
        }

        string Answer(string method, string path, NameValueCollection query, NameValueCollection form, ref int status)
        {
            string tool = query["tool"] ?? form["tool"];
            switch (method + " " + path)
            {
                case "POST /version/index.jsp":
                    return Data.Version == null ? "null" : new JObject { ["response"] = Data.Version }.ToString(Formatting.None);
                case "GET /mobile/getToolList.jsp":
                    return new JArray(Data.Tools.Select(name => new JObject { ["name"] = name })).ToString(Formatting.None);
                case "GET /mobile/getQuestionList.jsp":
                    return new JArray(Data.Questions.Select(question => new JObject { ["question"] = question })).ToString(Formatting.None);
                case "POST /user/get.jsp":
                    return GetUser(query["toolLogin"], tool);
                case "POST /enroll/sendQuestionOrEmail.jsp":
                    return CheckPassword(Find(query["login"], tool), form["password"]);
                case "POST /enroll/setEmail.jsp":
                    {
                        ServiceUser user = Find(query["login"], tool);
                        if (user == null)
                        {
                            return "send:false";
                        }
                        user.Email = query["email"];
                        return Json(user, true);
                    }
                case "POST /enroll/setQuestion.jsp":
                    return SetQuestions(Find(form["login"], tool), form);
                case "POST /setPasswordAndSendEmail/index.jsp":
                    return SendPassword(Find(query["toolLogin"], tool));
                case "POST /setPasswordAndSendEmail/validate.jsp":
                    {
                        ServiceUser user = Find(query["login"], tool);
                        if (user == null || form["password"] == null || !lastPasswordSent.TryGetValue(user.Login, out string sent) || sent != form["password"])
                        {
                            return "validate:false";
                        }
                        lastPasswordSent.Remove(user.Login);
                        return "validate:true";
                    }
                case "POST /user/unlock.jsp":
                    {
                        ServiceUser user = Find(query["toolLogin"], tool);
                        if (user == null)
                        {
                            return "false";
                        }
                        user.Locked = false;
                        return "true";
                    }
                case "POST /user/isUnlock.jsp":
                    {
                        ServiceUser user = Find(query["toolLogin"], tool);
                        return user != null && !user.Locked ? "true" : "false";
                    }
                case "POST /updatePassword/set.jsp":
                    {
                        ServiceUser user = Find(query["toolLogin"], tool);
                        string password = form["password1"];
                        if (user == null || password == null || password != form["password2"] || password.Length < 8)
                        {
                            status = 400;
                            return "";
                        }
                        user.Password = password;
                        user.Expired = false;
                        user.Temporary = false;
                        return password + " " + nextTicket++;
                    }
                default:
                    status = 404;
                    return "";
            }
        }

        /// <summary>The user with that login (in any case) in that tool, or null.</summary>
        ServiceUser Find(string login, string tool)
        {
            return Data.Users.FirstOrDefault(user => string.Equals(user.Login, login, StringComparison.OrdinalIgnoreCase) && user.Tools.Contains(tool));
        }

        string GetUser(string login, string tool)
        {
            if (!Data.Tools.Contains(tool))
            {
                return "FINISHED_EPASS_TOOL_CONNECT_ERROR";
            }
            if (string.IsNullOrEmpty(login))
            {
                return "FINISHED_EPASS_TOOL_LOGIN_ERROR";
            }
            ServiceUser user = Find(login, tool);
            if (user == null)
            {
                return "FINISHED_EPASS_TOOL_LOGIN_NOT_EXISTS_AT_ALL";
            }
            if (user.Disabled)
            {
                return "FINISHED_EPASS_TOOL_LOGIN_DISABLED";
            }
            if (user.Questions.Count == 0)
            {
                return "FINISHED_EPASS_TOOL_LOGIN_NOT_EXIST";
            }
            return Json(user, true);
        }

        static string CheckPassword(ServiceUser user, string password)
        {
            if (user == null)
            {
                return "error_cannot_connect";
            }
            if (user.Password != password)
            {
                return "error_wrong_password";
            }
            if (user.Locked)
            {
                return "error_is_locked";
            }
            if (user.Temporary)
            {
                return "error_reset_password";
            }
            if (user.Expired)
            {
                return "error_expired";
            }
            return string.IsNullOrEmpty(user.Email) ? "email" : "question";
        }

        string SetQuestions(ServiceUser user, NameValueCollection form)
        {
            List<ServiceAnswer> answers = new List<ServiceAnswer>();
            for (int i = 1; i <= 3; i++)
            {
                answers.Add(new ServiceAnswer { Question = form["question_-" + i], Answer = form["answer_-" + i] });
            }
            if (user == null || answers.Any(a => !Data.Questions.Contains(a.Question) || a.Answer == null) || answers.Select(a => a.Question).Distinct().Count() < 3)
            {
                return "load:false";
            }
            user.Questions = answers;
            return Json(user, false);
        }

        string SendPassword(ServiceUser user)
        {
            if (user == null || string.IsNullOrEmpty(user.Email))
            {
                return "sendmail:false";
            }
            const string letters = "ABCDEFGHJKLMNPQRSTUVWXYZabcdefghijkmnpqrstuvwxyz23456789";
            string password = new string(Enumerable.Range(0, 8).Select(_ => letters[RandomNumberGenerator.GetInt32(letters.Length)]).ToArray());
            lastPasswordSent[user.Login] = password;
            Outbox.Add((user.Email, password));
            Console.WriteLine("mail to " + user.Email + ": " + password);
            return "sendmail:true";
        }

        /// <summary>
        /// The user as a one-element array; answers upper-cased, and hashed (lowercase hex MD5 of
        /// the UTF-8 bytes) unless they are to go back as typed.
        /// </summary>
        static string Json(ServiceUser user, bool hashAnswers)
        {
            JArray questions = new JArray(user.Questions.Select(q => new JObject
            {
                ["question"] = q.Question,
                ["answer"] = hashAnswers ? Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(q.Answer.ToUpper()))).ToLowerInvariant() : q.Answer.ToUpper(),
            }));
            return new JArray(new JObject { ["login"] = user.Login, ["name"] = user.Name, ["questionList"] = questions }).ToString(Formatting.None);
        }
    }
}
