/*
 * Three class fixtures each start a RobotWebServer with user operator and password secret, asking
 * for Basic, Digest or Negotiate. The tests reach them through NetHttpClient with Base64
 * credentials, and through HttpAuthenticationManager.Instance with a NetworkCredential.
 * Authenticate is the shared path: the manager prepares the request by reference and must succeed
 * without returning a response of its own. The prepared request is then sent and its status
 * returned.
 */
using System;
using System.Net;
using System.Text;
using CalbeTia;
using RobHttpLib.DRAVEVIO.Robotics.Client;
using Xunit;

namespace RobHttpLib.Tests
{
    /// <summary>
    /// Credentials through NetHttpClient and HttpAuthenticationManager against the stand-in, which
    /// asks for Basic, Digest or another scheme.
    /// </summary>
    public class AuthenticationTests : IClassFixture<BasicServer>, IClassFixture<DigestServer>, IClassFixture<NegotiateServer>
    {
        private readonly BasicServer basic;
        private readonly DigestServer digest;
        private readonly NegotiateServer negotiate;
        /// <summary>
        /// These match the user and password that every fixture server is started with.
        /// </summary>
        private readonly NetworkCredential credential = new NetworkCredential("operator", "secret");

        public AuthenticationTests(BasicServer basic, DigestServer digest, NegotiateServer negotiate)
        {
            this.basic = basic;
            this.digest = digest;
            this.negotiate = negotiate;
        }

        private static string Base64(string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }

        private static HttpWebRequest Request(int port)
        {
            return (HttpWebRequest)WebRequest.Create(String.Format("http://127.0.0.1:{0}/list1.xhtml", port));
        }

        private HttpStatusCode Authenticate(int port)
        {
            HttpWebRequest request = Request(port);
            WebResponse first;
            // Through ref the manager may hand back a different request object; a null out
            // response means nothing was sent yet, so the caller sends it below.
            Assert.True(HttpAuthenticationManager.Instance.AuthenticateRequest(credential, "GET", ref request, out first));
            Assert.Null(first);
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            {
                return response.StatusCode;
            }
        }

        [Fact]
        public void NetHttpClientSendsFactoryCredentials()
        {
            NetHttpClientFactory factory = new NetHttpClientFactory();
            // The correct pair gets 200, and a wrong password gets the server's 401 back as a
            // status rather than as an exception.
            IResponse accepted = factory.CreateHttpClient("127.0.0.1", basic.Port, Base64("operator"), Base64("secret")).DoGet("list1.xhtml");
            Assert.Equal(200, accepted.GetStatus().GetCode());
            accepted.consume();
            IResponse refused = factory.CreateHttpClient("127.0.0.1", basic.Port, Base64("operator"), Base64("wrong")).DoGet("list1.xhtml");
            Assert.Equal(401, refused.GetStatus().GetCode());
            refused.consume();
        }

        [Fact]
        public void ManagerAnswersDigestAndBasicChallenges()
        {
            // The Digest server recomputes the MD5 response from its own nonce and opaque, so 200
            // means the manager answered every challenge field correctly.
            Assert.Equal(HttpStatusCode.OK, Authenticate(digest.Port));
            Assert.Equal(HttpStatusCode.OK, Authenticate(basic.Port));
        }

        [Fact]
        public void ManagerRefusesAnotherScheme()
        {
            // The server challenges with "Negotiate realm=...", and the manager is expected to
            // throw ApplicationException for that scheme.
            Assert.Throws<ApplicationException>(() => Authenticate(negotiate.Port));
        }

        [Fact]
        public void ManagerSendsNothingWithoutCredentials()
        {
            // No server listens on a fresh free port, so with null credentials the call is
            // expected to return true without ever reaching one.
            HttpWebRequest request = Request(Server.FreePort());
            WebResponse response;
            Assert.True(HttpAuthenticationManager.Instance.AuthenticateRequest(null, "GET", ref request, out response));
            Assert.Null(response);
        }
    }
}
