// Stands in for SharePoint 2010's web services: the IIS Windows (NTLM) sign-in in front of them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Mono.Security.Protocol.Ntlm;

namespace SharePointServer
{
    /// <summary>
    /// Runs the NTLM handshake (negotiate, challenge, authenticate) and checks the response
    /// against the stored password: NTLMv1 (the challenge offers no NTLM2 session key) or NTLMv2.
    /// An answer may come on another connection (Mono's client does that with keep-alive off),
    /// so it is checked against every challenge still open. A connection that has signed in
    /// stays signed in.
    /// </summary>
    public class NtlmAuthenticator
    {
        private readonly UserStore _users;
        private const int MaxOpenChallenges = 100;
        private readonly List<Type2Message> _challenges = new List<Type2Message>();
        private readonly Dictionary<string, string> _connections = new Dictionary<string, string>();

        public NtlmAuthenticator(UserStore users)
        {
            _users = users;
        }

        /// <summary>
        /// Returns the signed-in user, or null after writing the 401 that continues the handshake.
        /// </summary>
        public string Authenticate(HttpListenerContext context)
        {
            var connection = context.Request.RemoteEndPoint.ToString();
            var authorization = context.Request.Headers["Authorization"] ?? "";
            string user;
            if (!authorization.StartsWith("NTLM ", StringComparison.OrdinalIgnoreCase))
            {
                if (_connections.TryGetValue(connection, out user))
                {
                    return user;
                }
                Challenge(context.Response, "NTLM");
                return null;
            }

            byte[] message;
            try
            {
                message = Convert.FromBase64String(authorization.Substring(5).Trim());
            }
            catch (FormatException)
            {
                Challenge(context.Response, "NTLM");
                return null;
            }
            var type = message.Length > 8 ? message[8] : 0;
            if (type == 1)
            {
                var challenge = new Type2Message();
                challenge.Flags = NtlmFlags.NegotiateNtlm | NtlmFlags.NegotiateUnicode;
                _challenges.Add(challenge);
                if (_challenges.Count > MaxOpenChallenges)
                {
                    _challenges.RemoveAt(0);
                }
                Challenge(context.Response, "NTLM " + Convert.ToBase64String(challenge.GetBytes()));
                return null;
            }

            if (type == 3)
            {
                var answer = new Type3Message(message);
                var password = _users.GetPassword(answer.Domain, answer.Username);
                var sent = password == null ? null : _challenges.FirstOrDefault(c => Verify(c, answer, password));
                if (sent != null)
                {
                    _challenges.Remove(sent);
                    user = string.IsNullOrEmpty(answer.Domain) ? answer.Username : answer.Domain + "\\" + answer.Username;
                    _connections[connection] = user;
                    return user;
                }
            }
            _connections.Remove(connection);
            Challenge(context.Response, "NTLM");
            return null;
        }

        private static bool Verify(Type2Message challenge, Type3Message answer, string password)
        {
            if (answer.NT == null)
            {
                return false;
            }
            if (answer.NT.Length == 24)
            {
                byte[] lm, nt;
                ChallengeResponse2.Compute(challenge, NtlmAuthLevel.LM_and_NTLM, answer.Username, password, answer.Domain, out lm, out nt);
                return nt.SequenceEqual(answer.NT);
            }
            // NTLMv2: HMAC-MD5 keyed with NTOWFv2 over the server challenge and the client blob.
            byte[] ntHash;
            using (var md4 = Mono.Security.Cryptography.MD4.Create())
            {
                ntHash = md4.ComputeHash(Encoding.Unicode.GetBytes(password));
            }
            byte[] ntowfv2;
            using (var hmac = new HMACMD5(ntHash))
            {
                ntowfv2 = hmac.ComputeHash(Encoding.Unicode.GetBytes(answer.Username.ToUpperInvariant() + (answer.Domain ?? "")));
            }
            var blob = answer.NT.Skip(16).ToArray();
            using (var hmac = new HMACMD5(ntowfv2))
            {
                var proof = hmac.ComputeHash(challenge.Nonce.Concat(blob).ToArray());
                return proof.SequenceEqual(answer.NT.Take(16));
            }
        }

        private static void Challenge(HttpListenerResponse response, string header)
        {
            response.StatusCode = 401;
            response.AddHeader("WWW-Authenticate", header);
            response.ContentLength64 = 0;
        }
    }
}
