// Stands in for SharePoint 2010's web services: the accounts that sign in (NTLM, forms) and the
// sign-in cookies handed out for them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Xml.Linq;

namespace SharePointServer
{
    /// <summary>
    /// Accounts come from dataFolder/users.xml: &lt;Users&gt;&lt;User Name="" Password=""
    /// Domain=""/&gt;&lt;/Users&gt;. With no such file every request is served anonymously.
    /// </summary>
    public class UserStore
    {
        private readonly string _usersPath;
        private readonly Dictionary<string, Session> _sessions = new Dictionary<string, Session>();
        private readonly object _lock = new object();

        public UserStore(string dataFolder)
        {
            _usersPath = Path.Combine(dataFolder, "users.xml");
        }

        public bool AuthenticationRequired
        {
            get { return File.Exists(_usersPath); }
        }

        /// <summary>
        /// Returns the stored password of the account, or null; the user name may carry a
        /// "DOMAIN\" prefix, and the domain is compared only when both sides have one.
        /// </summary>
        public string GetPassword(string domain, string userName)
        {
            if (!File.Exists(_usersPath) || string.IsNullOrEmpty(userName))
            {
                return null;
            }
            var slash = userName.IndexOf('\\');
            if (slash >= 0)
            {
                domain = userName.Substring(0, slash);
                userName = userName.Substring(slash + 1);
            }
            var user = XDocument.Load(_usersPath).Root.Elements("User").FirstOrDefault(u =>
                string.Equals((string)u.Attribute("Name"), userName, StringComparison.OrdinalIgnoreCase) &&
                (string.IsNullOrEmpty(domain) || string.IsNullOrEmpty((string)u.Attribute("Domain")) ||
                 string.Equals((string)u.Attribute("Domain"), domain, StringComparison.OrdinalIgnoreCase)));
            return user == null ? null : ((string)user.Attribute("Password") ?? "");
        }

        /// <summary>
        /// Starts a session for the user and returns its cookie value.
        /// </summary>
        public string CreateSession(string userName, TimeSpan lifetime)
        {
            var bytes = new byte[24];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(bytes);
            }
            var token = Convert.ToBase64String(bytes).Replace('+', '-').Replace('/', '_');
            lock (_lock)
            {
                _sessions[token] = new Session { UserName = userName, Expires = DateTime.UtcNow.Add(lifetime) };
            }
            return token;
        }

        /// <summary>
        /// The user of a live session, or null.
        /// </summary>
        public string GetSessionUser(string token)
        {
            if (string.IsNullOrEmpty(token))
            {
                return null;
            }
            lock (_lock)
            {
                Session session;
                if (_sessions.TryGetValue(token, out session) && session.Expires > DateTime.UtcNow)
                {
                    return session.UserName;
                }
                _sessions.Remove(token);
                return null;
            }
        }

        private class Session
        {
            public string UserName;
            public DateTime Expires;
        }
    }
}
