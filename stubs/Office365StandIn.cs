// Stand-in for Office 365 (its Exchange Web Services endpoint and its sign-in), which cannot be had
// here. An HTTPS server on this machine, with the localhost certificate that make-certificate.sh
// makes: it checks Basic credentials against its own accounts (after a 401 challenge) or Bearer
// access tokens it issued, answers FindItem on the calendar folder from the calendar the run gives
// it, and trades refresh tokens it gave out for access tokens at /oauth2/token.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;

namespace Office365StandIn
{
    public class ExchangeServer : IDisposable
    {
        public const string CertificatePath = "/usr/local/share/office365-stand-in/localhost.pfx";

        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly XNamespace Messages = "http://schemas.microsoft.com/exchange/services/2006/messages";
        private static readonly XNamespace Types = "http://schemas.microsoft.com/exchange/services/2006/types";

        private readonly X509Certificate2 _certificate = new X509Certificate2(CertificatePath, "stand-in");
        private readonly TcpListener _listener;
        private readonly Dictionary<string, string> _passwords = new Dictionary<string, string>();
        private readonly List<(string Subject, DateTime Start, DateTime End)> _calendar = new List<(string, DateTime, DateTime)>();
        private readonly HashSet<string> _refreshTokens = new HashSet<string>();
        private readonly HashSet<string> _accessTokens = new HashSet<string>();

        /// <summary>
        /// Listens on 127.0.0.1 at the port of the given address.
        /// </summary>
        public ExchangeServer(Uri address)
        {
            _listener = new TcpListener(IPAddress.Loopback, address.Port);
            _listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public void AddAccount(string username, string password)
        {
            lock (_passwords)
                _passwords[username] = password;
        }

        public void AddCalendarItem(string subject, DateTime start, DateTime end)
        {
            lock (_calendar)
                _calendar.Add((subject, start, end));
        }

        /// <summary>
        /// Signs an account in: gives out a refresh token.
        /// </summary>
        public string IssueRefreshToken()
        {
            var token = Guid.NewGuid().ToString("N");
            lock (_refreshTokens)
                _refreshTokens.Add(token);
            return token;
        }

        public void Dispose() => _listener.Stop();

        private void Accept()
        {
            try
            {
                while (true)
                {
                    var client = _listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException)
            {
                // The listener was stopped.
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (var stream = new SslStream(client.GetStream()))
            {
                stream.AuthenticateAsServer(_certificate, false, SslProtocols.Tls12, false);
                var head = new StringBuilder();
                while (!head.ToString().EndsWith("\r\n\r\n"))
                {
                    var b = stream.ReadByte();
                    if (b < 0)
                        return;
                    head.Append((char)b);
                }
                var lines = head.ToString().Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                var headers = lines.Skip(1).Select(l => l.Split(new[] { ':' }, 2)).ToDictionary(p => p[0].Trim().ToLowerInvariant(), p => p[1].Trim());
                if (headers.TryGetValue("expect", out var expect) && expect.Equals("100-continue", StringComparison.OrdinalIgnoreCase))
                    Write(stream, "HTTP/1.1 100 Continue\r\n\r\n");
                var body = new byte[headers.TryGetValue("content-length", out var length) ? int.Parse(length) : 0];
                for (int read = 0; read < body.Length;)
                    read += stream.Read(body, read, body.Length - read);

                var path = lines[0].Split(' ')[1];
                var (status, contentType, content) = path == "/oauth2/token"
                    ? Token(Encoding.UTF8.GetString(body))
                    : IsAuthorized(headers) ? FindItem(Encoding.UTF8.GetString(body)) : ("401 Unauthorized", "text/plain", "Unauthorized");
                var bytes = Encoding.UTF8.GetBytes(content);
                Write(stream, "HTTP/1.1 " + status + "\r\nContent-Type: " + contentType + "; charset=utf-8\r\nContent-Length: " + bytes.Length
                    + (status.StartsWith("401") ? "\r\nWWW-Authenticate: Basic realm=\"Office 365 stand-in\"" : "") + "\r\nConnection: close\r\n\r\n");
                stream.Write(bytes, 0, bytes.Length);
            }
        }

        private static void Write(Stream stream, string text)
        {
            var bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }

        private bool IsAuthorized(Dictionary<string, string> headers)
        {
            if (!headers.TryGetValue("authorization", out var authorization))
                return false;
            if (authorization.StartsWith("Bearer "))
                lock (_accessTokens)
                    return _accessTokens.Contains(authorization.Substring(7));
            if (!authorization.StartsWith("Basic "))
                return false;
            var credentials = Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Substring(6))).Split(new[] { ':' }, 2);
            lock (_passwords)
                return credentials.Length == 2 && _passwords.TryGetValue(credentials[0], out var password) && password == credentials[1];
        }

        private (string, string, string) Token(string form)
        {
            var fields = form.Split('&').Select(f => f.Split(new[] { '=' }, 2)).ToDictionary(f => f[0], f => f.Length > 1 ? Uri.UnescapeDataString(f[1].Replace('+', ' ')) : "");
            lock (_refreshTokens)
            {
                if (fields.TryGetValue("grant_type", out var grantType) && grantType == "refresh_token"
                    && fields.TryGetValue("refresh_token", out var refreshToken) && _refreshTokens.Remove(refreshToken))
                {
                    var accessToken = Guid.NewGuid().ToString("N");
                    lock (_accessTokens)
                        _accessTokens.Add(accessToken);
                    // The answer says the token expires in 3600 seconds, but here it stays valid
                    // as long as the server runs, unlike Office 365, where access tokens expire.
                    return ("200 OK", "application/json", "{\"token_type\":\"Bearer\",\"expires_in\":3600,\"access_token\":\"" + accessToken + "\",\"refresh_token\":\"" + IssueRefreshToken() + "\"}");
                }
            }
            return ("400 Bad Request", "application/json", "{\"error\":\"invalid_grant\",\"error_description\":\"The refresh token is not valid.\"}");
        }

        private (string, string, string) FindItem(string soap)
        {
            var findItem = XDocument.Parse(soap).Descendants(Messages + "FindItem").SingleOrDefault();
            var view = findItem?.Element(Messages + "CalendarView");
            var isCalendar = findItem?.Element(Messages + "ParentFolderIds")?.Elements(Types + "DistinguishedFolderId").Any(f => (string)f.Attribute("Id") == "calendar") ?? false;
            // Only FindItem on the calendar folder with a CalendarView is served here; Exchange
            // Web Services also serves other folders and views, but this server gives
            // ErrorInvalidRequest for them.
            if (view == null || !isCalendar)
                return Response(Error("ErrorInvalidRequest", "The stand-in serves FindItem on the calendar folder with a CalendarView only."));
            var start = XmlConvert.ToDateTime((string)view.Attribute("StartDate"), XmlDateTimeSerializationMode.Local);
            var end = XmlConvert.ToDateTime((string)view.Attribute("EndDate"), XmlDateTimeSerializationMode.Local);
            if (end < start)
                return Response(Error("ErrorCalendarEndDateIsEarlierThanStartDate", "EndDate is earlier than StartDate"));
            var maxEntries = (int?)view.Attribute("MaxEntriesReturned") ?? int.MaxValue;
            (string Subject, DateTime Start, DateTime End)[] items;
            lock (_calendar)
                items = _calendar.Where(i => i.Start < end && i.End > start).OrderBy(i => i.Start).ToArray();
            return Response(new XElement(Messages + "FindItemResponseMessage", new XAttribute("ResponseClass", "Success"),
                new XElement(Messages + "ResponseCode", "NoError"),
                new XElement(Messages + "RootFolder",
                    new XAttribute("TotalItemsInView", items.Length),
                    new XAttribute("IncludesLastItemInRange", items.Length <= maxEntries),
                    new XElement(Types + "Items", items.Take(maxEntries).Select(i => new XElement(Types + "CalendarItem",
                        new XElement(Types + "Subject", i.Subject),
                        new XElement(Types + "Start", XmlConvert.ToString(i.Start, XmlDateTimeSerializationMode.Local)),
                        new XElement(Types + "End", XmlConvert.ToString(i.End, XmlDateTimeSerializationMode.Local))))))));
        }

        private static XElement Error(string responseCode, string messageText)
            => new XElement(Messages + "FindItemResponseMessage", new XAttribute("ResponseClass", "Error"),
                new XElement(Messages + "MessageText", messageText),
                new XElement(Messages + "ResponseCode", responseCode),
                new XElement(Messages + "DescriptiveLinkKey", 0));

        private static (string, string, string) Response(XElement responseMessage)
            => ("200 OK", "text/xml", new XElement(Soap + "Envelope", new XElement(Soap + "Body",
                new XElement(Messages + "FindItemResponse", new XElement(Messages + "ResponseMessages", responseMessage)))).ToString(SaveOptions.DisableFormatting));
    }
}
