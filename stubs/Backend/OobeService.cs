// Stand-in for the account service and the marketing sign-up behind the device setup plug-in's
// OOBE URL (Win10OobeUrl in PluginConfig.xml). Each form POST is printed and answered from what
// it carries; the data section "oobe", in memory, keeps what arrived ("received"), the accounts
// made ("accounts", e-mail addresses) and the devices registered ("devices"); "unavailable": n
// answers the next n requests with 503, as during an outage.
using System;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;

namespace Backend
{
    /// <summary>
    /// Creates accounts from the setup's user data and signs users up for marketing mail.
    /// </summary>
    public sealed class OobeService : IBackendService
    {
        private const string OobePath = "/lps/win10/oobe/2.0/";
        private readonly JObject _data;

        public OobeService(JObject data)
        {
            if (!(data["oobe"] is JObject section))
            {
                data["oobe"] = section = new JObject();
            }
            foreach (string list in new[] { "received", "accounts" })
            {
                section[list] = section[list] ?? new JArray();
            }
            section["devices"] = section["devices"] ?? new JObject();
            _data = section;
        }

        public bool Handle(HttpListenerContext context, string body)
        {
            if (context.Request.Url.AbsolutePath != OobePath)
            {
                return false;
            }
            var form = new JObject(body.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(pair => pair.Split(new[] { '=' }, 2))
                .Select(pair => new JProperty(WebUtility.UrlDecode(pair[0]), WebUtility.UrlDecode(pair.Length > 1 ? pair[1] : ""))));
            Console.WriteLine(body);
            XElement reply;
            lock (_data)
            {
                ((JArray)_data["received"]).Add(form);
                int unavailable = (int?)_data["unavailable"] ?? 0;
                if (unavailable > 0)
                {
                    _data["unavailable"] = unavailable - 1;
                    BackendServer.Reply(context, 503, "text/plain", "Service unavailable");
                    return true;
                }
                reply = form["optins"] != null ? SignUp(form) : CreateAccount(form);
            }
            BackendServer.Reply(context, 200, "text/xml", reply.ToString());
            return true;
        }

        private static bool IsValidEmail(string email) => Regex.IsMatch(email ?? "", @"^[^@\s]+@[^@\s]+\.[^@\s]+$");

        /// <summary>
        /// The user data blob (XML with email and name) gives the account: the address is the
        /// account's id; without one a starter account is made; a malformed or known address is
        /// refused. The device (model/serial) is registered on its first request.
        /// </summary>
        private XElement CreateAccount(JObject form)
        {
            XElement user;
            try
            {
                user = XElement.Parse((string)form["oBlob"] ?? "");
            }
            catch (System.Xml.XmlException)
            {
                user = new XElement("userdata");
            }
            string email = (string)user.Element("email") ?? "";
            string name = (string)user.Element("name") ?? "";
            var accounts = (JArray)_data["accounts"];
            bool known = accounts.Any(account => string.Equals((string)account, email, StringComparison.OrdinalIgnoreCase));
            string accountId = email.Length > 0 ? email : Guid.NewGuid().ToString("N");
            string result;
            if (email.Length > 0 && !IsValidEmail(email))
            {
                result = "USS-0100: invalid e-mail address";
                accountId = "";
            }
            else if (known)
            {
                result = "USS-0104: account already exists";
            }
            else
            {
                result = "<TicketInfo>" + Guid.NewGuid().ToString("N") + "</TicketInfo>";
                if (email.Length > 0)
                {
                    accounts.Add(email);
                }
            }
            string device = form["model"] + "/" + form["serial"];
            var devices = (JObject)_data["devices"];
            string registered = (string)devices[device];
            devices[device] = registered ?? DateTime.Now.ToString("s");

            return new XElement("QueryResponse",
                new XElement("Submitted", DateTime.Now.ToString("s")),
                new XElement("BlobData",
                    new XElement("UserInfo",
                        new XElement("EmailAddr", new XElement("Item", email), new XElement("Status", IsValidEmail(email) ? "valid" : "invalid"), new XElement("IsGovtEmail", "false")),
                        new XElement("FullName", new XElement("Item", name), new XElement("Status", name.Length > 0 ? "valid" : "empty")))),
                new XElement("Triggers",
                    new XElement("EvritraID",
                        new XElement("AccountUID", accountId),
                        new XElement("Status", email.Length > 0 ? "enabled" : "auto-enabled"),
                        new XElement("Result", XElement.Parse("<r>" + result + "</r>").Nodes())),
                    new XElement("RegisterDevice",
                        new XElement("Result", "{\"status\":\"ok\"}"),
                        new XElement("RecordCreated", registered ?? "{\"registered\":false}"))));
        }

        /// <summary>
        /// Signs the address up when it is well formed.
        /// </summary>
        private static XElement SignUp(JObject form)
        {
            string email = (string)form["email"];
            bool valid = IsValidEmail(email);
            return new XElement("QueryResponse",
                new XElement("AccountInfo", new XElement("UserInfo", new XElement("EmailAddr", new XElement("Item", email)))),
                new XElement("Triggers", new XElement("MktngSignUp",
                    new XElement("Status", valid ? "enabled" : "invalid"),
                    new XElement("Result", valid ? "success" : "failure"))));
        }
    }
}
