/*
 * Sends an HTTP request and, when the server answers 401 with a WWW-Authenticate challenge, builds
 * a replacement request that carries an Authorization header. AuthenticateRequest parses the
 * challenge with ExtractAuthenticateHeaderParametes into an AuthenticateParams and asks the
 * caller's credentials for a NetworkCredential matching the scheme. GetAuthenticationHandler then
 * picks the Digest or Basic handler, which writes the header value. The new request is handed back
 * unsent through the ref parameter, so the caller must issue it. The manager holds no per-request
 * state and is reached through one lazily created Instance.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Net;

namespace CalbeTia
{
    public class HttpAuthenticationManager
    {
        /// <summary>
        /// Computes a Digest answer from the challenge's realm, nonce, qop and optional algorithm
        /// and opaque values, together with the HTTP method and the request's path.
        /// </summary>
        private class DigestAuthenticationHandler : IAuthenticationHandler
        {
            private readonly IAuthenticateParams m_authenticateParams;
            private readonly string m_method;

            public DigestAuthenticationHandler(IAuthenticateParams authenticateParams, string method)
            {
                m_authenticateParams = authenticateParams;
                m_method = method;
            }

            /// <summary>
            /// Returns true whenever it finishes; an unsupported qop, or auth-int without an
            /// entity-body parameter, throws NotSupportedException instead.
            /// </summary>
            public bool GetAuthorizationHeader(NetworkCredential credential, out string header)
            {
                byte[] rndBytes = new byte[4];
                using (RandomNumberGenerator rng = new RNGCryptoServiceProvider())
                {
                    rng.GetBytes(rndBytes);
                }
                // Four random bytes are read as an unsigned number, reduced modulo 876599 and
                // offset, which gives a client nonce from 123400 to 999998. It is written in
                // decimal, and the same value goes into both the hash and the header.
                int cnonce = 123400 + (int)(BitConverter.ToUInt32(rndBytes, 0) % (999999 - 123400)); // Calculate this once
                // The counter is sent as eight hex digits, 00000001 for this first use of the nonce.
                // It is used both in the response hash and in the header, so the two always agree.
                int nc = 1; // '00000001' - Client must maintains this for every open request.
                string method = m_method;
                string qop = null;

                // qop is optional in the challenge; when it is absent qop stays null and the
                // response hash below takes the shorter form without nc, cnonce and qop.
                if (m_authenticateParams.ContainsParam("qop"))
                {
                    if (m_authenticateParams["qop"].Contains(","))
                    {

                        // Entries are compared exactly as split, without trimming. The loop stops
                        // at the first "auth", and "auth-int" is kept only if no "auth" follows,
                        // so "auth-int,auth" yields "auth".
                        string[] qops = m_authenticateParams["qop"].Split(',');

                        for (int i = 0; i < qops.Length; i++)
                        {
                            if (qops[i] == "auth")
                            {
                                qop = "auth";
                                break;
                            }
                            else if (qops[i] == "auth-int")
                            {
                                qop = "auth-int";
                            }
                            
                        }

                        // None of the listed entries was exactly "auth" or "auth-int".
                        if (qop == null)
                        {
                            throw new NotSupportedException("qop");
                        }
                    }
                    else
                    {
                        // A single value must be exactly "auth-int" or "auth"; anything else
                        // throws.
                        if (m_authenticateParams["qop"] == "auth-int")
                        {
                            qop = "auth-int";
                        }
                        else if ((m_authenticateParams["qop"] == "auth"))
                        {
                            qop = "auth";
                        }
                        else
                        {
                            throw new NotSupportedException("qop");
                        }
                    }
                }

                // HA1 is the plain "user:realm:password" string, for example "u:r:p" for user u,
                // realm r and password p, and it is hashed to 32 lowercase hex digits.
                string HA1 = string.Format("{0}:{1}:{2}", credential.UserName, m_authenticateParams["realm"], credential.Password);
                string HA1hash = GetHash(HA1);
                string HA2;
                
                // For auth-int the body hash comes from an "entity-body" parameter of the
                // challenge, not from the request itself.
                if (qop != null && qop == "auth-int")
                {
                    if (!m_authenticateParams.ContainsParam("entity-body"))
                    {
                        throw new NotSupportedException("entity-body");
                    }

                    HA2 = string.Format("{0}:{1}:{2}", method, m_authenticateParams.RequestUri.PathAndQuery, GetHash(m_authenticateParams["entity-body"]));
                }
                else if (qop == null || qop == "auth")
                {
                    // Only the path and query of the request URI enter the hash, as in
                    // "GET:/dir/index.html", and the header sends the same string as uri so the
                    // two match.
                    HA2 = string.Format("{0}:{1}", method, m_authenticateParams.RequestUri.PathAndQuery);
                }
                else
                {
                    throw new NotSupportedException("qop");
                }

                string HA2Hash = GetHash(HA2);

                string response;
                if (qop != null && (qop == "auth" || qop == "auth-int"))
                {
                    // The counter is formatted as eight lowercase hex digits (1 gives "00000001")
                    // and the cnonce in decimal, so the hashed text is
                    // "HA1:nonce:00000001:cnonce:qop:HA2".
                    response = GetHash(string.Format("{0}:{1}:{2:x8}:{3}:{4}:{5}", HA1hash, m_authenticateParams["nonce"], nc, cnonce, qop, HA2Hash));
                }
                else
                {
                    // Without qop only the two hashes and the nonce are combined: "HA1:nonce:HA2".
                    response = GetHash(string.Format("{0}:{1}:{2}", HA1hash, m_authenticateParams["nonce"], HA2Hash));
                }

                // Construct Auth header
                // 'Authorization: Digest username="Mufasa", realm="testrealm@host.com", nonce="dcd98b7102dd2f0e8b11d0f600bfb0c093", uri="/dir/index.html", qop=auth, nc=00000001, cnonce="0a4f113b", response="6629fae49393a05397450978507c4ef1", opaque="5ccc069c403ebaf9f0171e9517f40e41"'
                header = string.Format(
                    "{0} username=\"{1}\", realm=\"{2}\", nonce=\"{3}\", algorithm={4}, uri=\"{5}\"{6}, nc={7:x8}, cnonce=\"{8}\", response=\"{9}\"{10}",
                    m_authenticateParams.AthenticateType, credential.UserName, m_authenticateParams["realm"], m_authenticateParams["nonce"],
                    m_authenticateParams.ContainsParam("algorithm") ? m_authenticateParams["algorithm"] : "MD5", // MD5 when the challenge names none
                    m_authenticateParams.RequestUri.PathAndQuery, qop != null? string.Format(", qop={0}", qop) : "", nc, cnonce, response,
                    m_authenticateParams.ContainsParam("opaque") ? string.Format(", opaque=\"{0}\"", m_authenticateParams["opaque"]) : "");
                // The header built above starts with the challenge's own scheme word and names MD5
                // when the challenge gave no algorithm. It adds qop and opaque only when they
                // apply, and it writes nc and cnonce in every case.
                return true;
            }

            /// <summary>
            /// Hashes the ASCII bytes of the input with MD5. BitConverter renders the digest as
            /// "AB-CD-…", so the dashes are removed and the letters lowered, giving 32 hex digits.
            /// Characters outside ASCII become '?' before hashing.
            /// </summary>
            private string GetHash(string strIn)
            {
                ASCIIEncoding enc = new ASCIIEncoding();
                MD5 md5Hasher = new MD5CryptoServiceProvider();
                byte[] bsIn = enc.GetBytes(strIn);
                byte[] bsHash = md5Hasher.ComputeHash(bsIn);
                string strOut = BitConverter.ToString(bsHash);
                strOut = strOut.Replace("-", "").ToLower();
                return strOut;
            }

        }

        /// <summary>
        /// Writes the challenge's scheme word followed by the Base64 of the ASCII bytes of
        /// "user:password"; for example "u:p" becomes "dTpw".
        /// </summary>
        private class BasicAuthenticationHandler : IAuthenticationHandler
        {
            private readonly IAuthenticateParams m_authenticateParams;
            private readonly string m_method;

            public BasicAuthenticationHandler(IAuthenticateParams authenticateParams, string method)
            {
                m_authenticateParams = authenticateParams;
                m_method = method;
            }

            public bool GetAuthorizationHeader(NetworkCredential credential, out string header)
            {
                header = string.Format("{0} {1}", m_authenticateParams.AthenticateType, Convert.ToBase64String(Encoding.ASCII.GetBytes(string.Format("{0}:{1}", credential.UserName, credential.Password))));
                return true;
            }
        }

        /// <summary>
        /// The one shared manager, created on the first read of Instance; _lockObj guards that
        /// creation.
        /// </summary>
        private static HttpAuthenticationManager _self;
        private static object _lockObj = new object();

        private HttpAuthenticationManager()
        {
        }

        public static HttpAuthenticationManager Instance
        {
            get
            {
                // The outer check skips the lock once the instance exists. The inner check makes
                // sure that, of threads that pass the first test together, only the first one
                // inside the lock creates it.
                if (_self == null)
                {
                    lock (_lockObj)
                    {
                        if (_self == null)
                        {
                            _self = new HttpAuthenticationManager();
                        }
                    }
                }

                return _self;
            }
        }

        /// <summary>
        /// Returns true on every path that does not throw. With null credentials nothing is sent
        /// and webResponse stays null. If GetResponse succeeds, webResponse holds the reply and
        /// webRequest is unchanged. After a usable 401 challenge, webResponse stays null and
        /// webRequest is replaced with an unsent request to the same URI; method feeds the Digest
        /// hash.
        /// </summary>
        public bool AuthenticateRequest(ICredentials credentials, string method, ref HttpWebRequest webRequest, out WebResponse webResponse)
        {
            webResponse = null;

            if (credentials == null)
            {
                return true;
            }

            if (webRequest == null)
            {
                throw new ArgumentNullException("webRequest");
            }
            
            try
            {
                webResponse = webRequest.GetResponse();
            }
            catch (WebException ex)
            {
                // Every other failure is rethrown unchanged, including timeouts, a 404, or a
                // protocol error that has no response.
                if (ex.Status != WebExceptionStatus.ProtocolError || ex.Response == null || ((HttpWebResponse)ex.Response).StatusCode != HttpStatusCode.Unauthorized)
                {
                    throw;
                }

                string authenticateHeader = ex.Response.Headers["WWW-Authenticate"];
                // The challenge is read; closing it frees its connection for the retry.
                ex.Response.Close();

                if (string.IsNullOrEmpty(authenticateHeader))
                {
                    throw new ApplicationException("No Authenticate Header");
                }

                IAuthenticateParams authenticateParams;

                if (!ExtractAuthenticateHeaderParametes(authenticateHeader, webRequest.RequestUri, out authenticateParams))
                {
                    throw new ApplicationException("Failed to extract WWW-Authenticate header");
                }

                // The lookup uses the request URI and the scheme word, such as "Digest", so a
                // CredentialCache entry has to be registered under that scheme.
                NetworkCredential netCredential = credentials.GetCredential(webRequest.RequestUri, authenticateParams.AthenticateType);
                
                if (netCredential == null)
                {
                    throw new ApplicationException("Credential mismatch error");
                }

                IAuthenticationHandler authenticationHandler;

                if (!GetAuthenticationHandler(authenticateParams, method, out authenticationHandler))
                {
                    throw new ApplicationException("Failed to get authentication handler");
                }

                string authorization;

                if (!authenticationHandler.GetAuthorizationHeader(netCredential, out authorization))
                {
                    throw new ApplicationException("Failed to get authentication header");
                }

                // Only the Authorization header, UserAgent and ContentType carry over; everything
                // else on the new request keeps the defaults from WebRequest.Create.
                HttpWebRequest oldWebRequest = webRequest;
                webRequest = (HttpWebRequest) WebRequest.Create(webRequest.RequestUri);
                webRequest.Headers["Authorization"] = authorization;
                webRequest.UserAgent = oldWebRequest.UserAgent;
                webRequest.ContentType = oldWebRequest.ContentType;
            }

            return true;
        }

        /// <summary>
        /// Matches the scheme word exactly and case-sensitively; any other scheme gives false and a
        /// null handler, which the caller turns into ApplicationException.
        /// </summary>
        private bool GetAuthenticationHandler(IAuthenticateParams authenticateParams, string method, out IAuthenticationHandler authenicationHandler)
        {
            switch (authenticateParams.AthenticateType)
            {
                case "Digest":
                    authenicationHandler = new DigestAuthenticationHandler(authenticateParams, method);
                    return true;
                case "Basic":
                    authenicationHandler = new BasicAuthenticationHandler(authenticateParams, method);
                    return true;
                default:
                    break;
            }

            authenicationHandler = null;
            return false;
        }

        /// <summary>
        /// Splits the challenge on commas into name/value pairs with quotes stripped. The first
        /// piece also yields the scheme, and pieces without '=' are joined back onto the previous
        /// value.
        /// </summary>
        private static bool ExtractAuthenticateHeaderParametes(string authenticateHeader, Uri requestUri, out IAuthenticateParams authenticateParams)
        {
            authenticateParams = null;

            IDictionary<string, string> authenticateParamsDic = new Dictionary<string, string>();
            
            // e.g. WWW-Authenticate: Digest realm="testrealm@host.com", qop="auth,auth-int", nonce="dcd98b7102dd2f0e8b11d0f600bfb0c093", opaque="5ccc069c403ebaf9f0171e9517f40e41"
            string[] authenticateParamsHeadersArray = authenticateHeader.Split(',');
            
            if (authenticateParamsHeadersArray.Length == 0)
            {
                return false;
            }
            
            // extact the first auth param which contatis the auth type e.g. Digest realm="testrealm@host.com" in Digest realm="testrealm@host.com"
            // Only the first '=' splits, so a value that holds '=', such as a padded nonce, stays whole.
            string[] tmp = authenticateParamsHeadersArray[0].Split(new char[] { '=' }, 2);
            // The text before the first '=' holds the scheme and the first parameter name
            // separated by a space, so "Digest realm" yields "Digest" and "realm".
            string[] tmp2 = tmp[0].Split(' ');
            string authenticationType = tmp2[0].Trim();
            authenticateParamsDic.Add(tmp2[1].Trim(), tmp[1].Replace('"', ' ').Trim());
            string lastKey = tmp2[1].Trim();
       
            // extract auth params
            for (int i = 1; i < authenticateParamsHeadersArray.Length; i++)
            {
                // Each later piece splits at its first '=', and a name seen again overwrites its
                // earlier value. Because qop="auth,auth-int" splits into qop="auth and auth-int",
                // the second piece has no '=' and is appended, which restores "auth,auth-int".
                int idx = authenticateParamsHeadersArray[i].IndexOf('=');
                if (idx < 0)
                {
                    // continuation of a quoted value that contains a comma, e.g. qop="auth,auth-int"
                    authenticateParamsDic[lastKey] = authenticateParamsDic[lastKey] + "," + authenticateParamsHeadersArray[i].Replace('"', ' ').Trim();
                    continue;
                }
                lastKey = authenticateParamsHeadersArray[i].Substring(0, idx).Trim();
                // Remove keeps everything after the first '=', so further '=' signs inside a value
                // survive.
                authenticateParamsDic[lastKey] = authenticateParamsHeadersArray[i].Remove(0, idx + 1).Replace('"', ' ').Trim();
            }
            
            // Reaching this point always returns true, with the new object holding this dictionary
            // and the request URI.
            authenticateParams = new AuthenticateParams(authenticationType, authenticateParamsDic, requestUri);

            return true;
        }
    }

}
