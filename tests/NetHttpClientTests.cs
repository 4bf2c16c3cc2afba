using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using RobHttpLib.DRAVEVIO.Robotics.Client;
using RobHttpLib.DRAVEVIO.Robotics.Client.State.Xhtml;
using Xunit;

namespace RobHttpLib.Tests
{
    /// <summary>
    /// The six verbs of NetHttpClient against the stand-in for the robot controller's web server.
    /// </summary>
    public class NetHttpClientTests : IClassFixture<Server>
    {
        private readonly IHttpClient client;

        public NetHttpClientTests(Server server)
        {
            client = new NetHttpClientFactory().CreateHttpClient("127.0.0.1", server.Port);
        }

        private void Expect(int code, IResponse response)
        {
            Assert.Equal(code, response.GetStatus().GetCode());
            response.consume();
        }

        /// <summary>
        /// Fails the test unless the GET answers OK, then returns the body as text.
        /// </summary>
        private string Body(string url)
        {
            IResponse response = client.DoGet(url);
            Assert.True(response.IsHttpOK());
            return response.GetEntityString();
        }

        [Fact]
        public void GetTurnsAPageIntoApplicationState()
        {
            IResponse response = client.DoGet("list1.xhtml");
            Assert.True(response.IsHttpOK());
            AppState app = response.GetApplicationState();
            Assert.Equal("Robots", app.Title);
            Assert.Equal(2, ((ResourceState)app.State).GetResources().Count);
        }

        [Fact]
        public void PutAndPostBodiesAreReadBack()
        {
            // A non-ASCII character, a 1000-character run of euro signs and a stream body must all
            // come back byte for byte through the server's store.
            Expect(201, client.DoPut(client.CreateRequest("put/string", "speed=10 \u00e9")));
            Assert.Equal("speed=10 \u00e9", Body("put/string"));
            string euros = new string('\u20ac', 1000);
            Expect(201, client.DoPut(client.CreateRequest("put/long", euros)));
            Assert.Equal(euros, Body("put/long"));
            Expect(201, client.DoPut(client.CreateRequest("put/stream", new MemoryStream(Encoding.UTF8.GetBytes("from a stream")))));
            Assert.Equal("from a stream", Body("put/stream"));
            IRequest pairs = client.CreateRequest("put/pairs");
            // Parameters go out urlencoded: "a b" becomes a+b and "1&2" becomes 1%262, as the body
            // read back shows.
            pairs.AddParameter("a b", "1&2");
            Expect(201, client.DoPut(pairs));
            Assert.Equal("a+b=1%262", Body("put/pairs"));
            Expect(201, client.DoPost(client.CreateRequest("post/string", "posted")));
            Assert.Equal("posted", Body("post/string"));
            pairs = client.CreateRequest("post/pairs");
            pairs.AddParameter("n", "1");
            pairs.AddParameter("m", "x y");
            Expect(201, client.DoPost(pairs));
            Assert.Equal("n=1&m=x+y", Body("post/pairs"));
        }

        [Fact]
        public void PutWithContentTypeHeaderCanBecomeApplicationState()
        {
            // RobotWebServer keeps the Content-Type sent with a PUT and returns it on GET, so this
            // header is what lets the stored page parse as XHTML; links.xhtml's title is
            // Controller.
            IRequest request = client.CreateRequest("put/page.xhtml", File.OpenRead("links.xhtml"));
            request.AddHeader("Content-Type", "application/xhtml+xml; charset=utf-8");
            Expect(201, client.DoPut(request));
            Assert.Equal("Controller", client.DoGet("put/page.xhtml").GetApplicationState().Title);
        }

        [Fact]
        public void ChunkedPageWithoutContentLengthBecomesApplicationState()
        {
            // A separate listener is needed because RobotWebServer always sets ContentLength64.
            // This one answers a single request with chunked transfer and no length.
            HttpListener listener = new HttpListener();
            int port = Server.FreePort();
            listener.Prefixes.Add(String.Format("http://127.0.0.1:{0}/", port));
            listener.Start();
            Task.Run(() =>
            {
                HttpListenerResponse response = listener.GetContext().Response;
                response.ContentType = "application/xhtml+xml";
                response.SendChunked = true;
                byte[] page = File.ReadAllBytes("links.xhtml");
                response.OutputStream.Write(page, 0, page.Length);
                response.Close();
            });
            try
            {
                IResponse chunked = new NetHttpClientFactory().CreateHttpClient("127.0.0.1", port).DoGet("links.xhtml");
                // The asserted empty string is what GetHeader returns for an absent header.
                Assert.Equal("", chunked.GetHeader("Content-Length"));
                Assert.Equal("Controller", chunked.GetApplicationState().Title);
            }
            finally
            {
                // Closing in finally frees the port even when an assertion fails.
                listener.Close();
            }
        }

        [Fact]
        public void DeleteRemovesWhatWasPut()
        {
            // The server answers 204 only when it removed a stored body; the 404 that follows
            // shows that neither a stored body nor a file remains at that path.
            Expect(201, client.DoPut(client.CreateRequest("put/gone", "x")));
            Expect(204, client.DoDelete("put/gone"));
            Expect(404, client.DoGet("put/gone"));
        }

        [Fact]
        public void HeadAndOptionsAnswer()
        {
            IResponse head = client.DoHead("list1.xhtml");
            // RobotWebServer sets ContentLength64 to the file's size even for HEAD, while writing
            // no body, so the header equals the file's length on disk.
            Assert.Equal(new FileInfo("list1.xhtml").Length.ToString(), head.GetHeader("Content-Length"));
            Expect(200, head);
            IResponse options = client.DoOptions("list1.xhtml");
            // OPTIONS answers 200 with an Allow header listing all six verbs.
            Assert.Contains("DELETE", options.GetHeader("Allow"));
            Expect(200, options);
        }

        [Fact]
        public void FailuresBecomeHttpClientException()
        {
            // No server listens on the freshly probed port, so the refused connection must surface
            // as HttpClientException; a PUT with an empty body is expected to throw as well.
            IHttpClient nobody = new NetHttpClientFactory().CreateHttpClient("127.0.0.1", Server.FreePort());
            Assert.Throws<HttpClientException>(() => nobody.DoGet("list1.xhtml"));
            Assert.Throws<HttpClientException>(() => client.DoPut(client.CreateRequest("put/empty", "")));
        }
    }
}
