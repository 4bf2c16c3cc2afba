/*
 * One RobotWebServer fixture is shared by the class. Each test fetches form.xhtml afresh, fills a
 * named form and submits it through NetHttpClient. It then checks the server side: the body stored
 * under the form's action, the request log, or what a later GET returns. Stored bodies stay in the
 * server's memory for the whole class, so the tests write to separate paths: posted, deleted, and
 * uploads/ followed by a temp file name.
 */
using System.IO;
using System.Text;
using RobHttpLib.DRAVEVIO.Robotics.Client;
using RobHttpLib.DRAVEVIO.Robotics.Client.State.Xhtml;
using RobHttpLib.DRAVEVIO.Robotics.Client.State.Xhtml.Forms;
using Xunit;

namespace RobHttpLib.Tests
{
    /// <summary>
    /// Form.Submit through NetHttpClient against the stand-in, which keeps what forms send.
    /// </summary>
    public class FormSubmitTests : IClassFixture<Server>
    {
        private readonly Server server;
        private readonly IHttpClient client;

        public FormSubmitTests(Server server)
        {
            this.server = server;
            client = new NetHttpClientFactory().CreateHttpClient("127.0.0.1", server.Port);
        }

        private Form GetForm(string name)
        {
            // Parsing anew on each call keeps a value set on a field in one test out of the next.
            return ((FormResourceState)client.DoGet("form.xhtml").GetApplicationState().State).GetForm(name);
        }

        private void Expect(int code, IResponse response)
        {
            Assert.Equal(code, response.GetStatus().GetCode());
            response.consume();
        }

        [Fact]
        public void PostFormSendsItsFieldsUrlencoded()
        {
            Form form = GetForm("post");
            form.GetFirstInputFormField("name").Value = "rob 2";
            ((SelectFormField)form.GetFormField("mode")).SetSelectedOption("manual");
            Expect(201, form.Submit(client));
            // Fields arrive in document order, urlencoded: "rob 2" becomes rob+2, and & becomes
            // %26. speed comes from the limits field set, the hidden token is sent, and the
            // unchecked off box is left out.
            Assert.Equal("speed=10&name=rob+2&on=yes&mode=manual&token=a%26b", client.DoGet("posted").GetEntityString());
        }

        [Fact]
        public void GetFormSendsDataAsQuery()
        {
            Expect(200, GetForm("get").Submit(client, "q=1"));
            // A GET form appends the data given to Submit as a query; the server logs the raw URL,
            // query included, with its status.
            Assert.Contains("GET /list1.xhtml?q=1 200", server.Log.ToString());
        }

        [Fact]
        public void DeleteFormDeletes()
        {
            // The server answers DELETE with 204 only when it removed a stored body, so this PUT
            // must come first and the delete form must target this path; the 404 afterwards
            // confirms the removal.
            Expect(201, client.DoPut(client.CreateRequest("deleted", "x")));
            Expect(204, GetForm("delete").Submit(client));
            Expect(404, client.DoGet("deleted"));
        }

        [Theory]
        [InlineData("put")]
        [InlineData("postfile")]
        public void FileFieldUploadsTheFile(string formName)
        {
            // GetTempFileName creates the file, and the finally block deletes it even when an
            // assertion fails.
            string file = Path.GetTempFileName();
            try
            {
                File.WriteAllText(file, "program " + formName);
                Form form = GetForm(formName);
                ((InputFormField)form.GetFileFormField()).Value = file;
                Expect(201, form.Submit(client));
                Assert.Equal("program " + formName, client.DoGet("uploads/" + Path.GetFileName(file)).GetEntityString());
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void MissingFileOrDirectoryIsRefused()
        {
            // Both a path that does not exist and a folder path are expected to make Submit throw
            // HttpClientException.
            Form form = GetForm("put");
            InputFormField field = (InputFormField)form.GetFileFormField();
            field.Value = Path.Combine(Path.GetTempPath(), "no such file");
            Assert.Throws<HttpClientException>(() => form.Submit(client));
            field.Value = Path.GetTempPath();
            Assert.Throws<HttpClientException>(() => form.Submit(client));
        }
    }
}
