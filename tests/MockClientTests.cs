/*
 * Runs without a server: MockHttpClient answers from the data files beside the tests. Each test
 * parses one or more pages and checks the object model built from them: status, title, links and
 * paging on list pages, fields and field sets on form pages, and the refusal of bad answers. The
 * last few tests check the helper rules that form submission relies on. These are option
 * selection, urlencoding by ToFormData, parameters replacing a request's entity, and Base64
 * decoding of credentials in both factories.
 */
using System;
using System.Collections.Specialized;
using System.Text;
using RobHttpLib.DRAVEVIO.Robotics.Client;
using RobHttpLib.DRAVEVIO.Robotics.Client.State.Xhtml;
using RobHttpLib.DRAVEVIO.Robotics.Client.State.Xhtml.Forms;
using Xunit;

namespace RobHttpLib.Tests
{
    /// <summary>
    /// Parsing, paging, walking and the rules that forms rest on, through MockHttpClient over the
    /// files of data/, which the build copies beside the tests.
    /// </summary>
    public class MockClientTests
    {
        private readonly IHttpClient client = new MockHttpClientFactory().CreateHttpClient("localhost", 80);

        /// <summary>
        /// The status is not checked here, so any failure to fetch or parse surfaces as an
        /// exception from this call.
        /// </summary>
        private AppState Get(string file)
        {
            return client.DoGet(file).GetApplicationState();
        }

        /// <summary>
        /// Paging calls return an IResponse, so their result needs parsing and a cast before
        /// resources can be read.
        /// </summary>
        private static ResourceState StateOf(IResponse response)
        {
            return (ResourceState)response.GetApplicationState().State;
        }

        [Fact]
        public void ListPageGivesStatusTitleResourcesAndLinks()
        {
            AppState app = Get("list1.xhtml");
            Assert.Equal("Robots", app.Title);
            Assert.Equal(200, app.Status.Code);
            Assert.Equal("ok", app.Status.Message);
            ResourceState state = Assert.IsType<ResourceState>(app.State);
            Assert.Equal("list1.xhtml", state.Self.Href);
            Assert.Equal("links.xhtml", state.GetLink("controller").Href);
            // list1.xhtml is the first of two pages: it has next and last links but no previous
            // link.
            Assert.True(state.HasNext() && state.HasLast() && !state.HasPrevious());
            Assert.Equal(2, state.GetResources().Count);
            Resource rob1 = state.GetResource("rob1");
            Assert.Equal("robot", rob1.TypeName);
            Assert.Equal("arm", rob1.GetResourceProperty("type").Value);
            Assert.Equal("auto", rob1.GetResourceProperty("mode").Value);
            // A resource carries its own self and named links, apart from the page's own; rob1's
            // self link leads to links.xhtml.
            Assert.Equal("links.xhtml", rob1.Self.Href);
            Assert.Equal("form.xhtml", rob1.GetLink("speed").Href);
            Assert.Equal("track", state.GetResource("rob2").GetResourceProperty("type").Value);
        }

        [Fact]
        public void FormPageGivesFieldsAndFieldSet()
        {
            // A page holding forms parses to FormResourceState rather than ResourceState.
            FormResourceState state = Assert.IsType<FormResourceState>(Get("form.xhtml").State);
            Form form = state.GetForm("post");
            Assert.Equal("posted", form.Action);
            Assert.Equal("rob 1", form.GetFirstInputFormField("name").Value);
            Assert.Equal(FormFieldType.HIDDEN, form.GetFormField("token").FieldType);
            Assert.True(((CheckboxFormField)form.GetFormField("on")).Checked);
            Assert.False(((CheckboxFormField)form.GetFormField("off")).Checked);
            SelectFormField mode = (SelectFormField)form.GetFormField("mode");
            Assert.Equal(new[] { "auto", "manual" }, mode.GetAvailableOptions());
            Assert.Equal("auto", mode.GetSelectedOption());
            // Fields inside a field set are reached through GetFieldSet.
            Assert.Equal("10", form.GetFieldSet("limits").GetFirstInputFormField("speed").Value);
            // name, on, off and mode: the hidden field is left out and the submit input dropped.
            Assert.Equal(4, form.GetFormFields().Count);
            Assert.Equal(FormFieldType.FILE, state.GetForm("put").GetFileFormField().FieldType);
            // The added field shares the name "name" and so becomes the second entry of
            // GetFormFields("name"). The class lookup finding only that one shows the parsed name
            // field lacks the class spare.
            form.AddFormField(new InputFormField("name") { ClassName = "spare" });
            Assert.Same(form.GetFormFields("name")[1], Assert.Single(form.GetFormFieldsWithClass("spare")));
        }

        [Fact]
        public void StateWithLinksOnlyHasNoResources()
        {
            ResourceState state = Assert.IsType<ResourceState>(Get("links.xhtml").State);
            // A page with links only yields an empty resource list, not null.
            Assert.Empty(state.GetResources());
            Assert.Equal("list1.xhtml", state.GetLink("robots").Href);
        }

        [Theory]
        [InlineData("no_content_test", "204")]
        [InlineData("zero_content_length_test", "Content-Length is 0")]
        [InlineData("invalid_content_length_test", "Content-Length xx")]
        [InlineData("notxml.txt", "Error parsing XHTML")]
        public void ApplicationStateIsRefused(string file, string reason)
        {
            // Each file fails at a different step: 204 with no content, Content-Length 0, a
            // Content-Length that is not a number, and a body that is not XHTML. Each must arrive
            // as an HttpClientException whose message holds the given text.
            Assert.Contains(reason, Assert.Throws<HttpClientException>(() => Get(file)).Message);
        }

        [Fact]
        public void PagingFollowsNavigationLinks()
        {
            ResourceState first = (ResourceState)Get("list1.xhtml").State;
            // With two pages, Next and Last from the first page both land on the second, and
            // Previous and First from the second both return to the first.
            ResourceState second = StateOf(first.Next(client));
            Assert.NotNull(second.GetResource("rob3"));
            Assert.NotNull(StateOf(first.Last(client)).GetResource("rob3"));
            Assert.NotNull(StateOf(second.Previous(client)).GetResource("rob1"));
            Assert.NotNull(StateOf(second.First(client)).GetResource("rob1"));
            // Moving past either end throws HttpClientException instead of returning null.
            Assert.Throws<HttpClientException>(() => first.Previous(client));
            Assert.Throws<HttpClientException>(() => first.First(client));
            Assert.Throws<HttpClientException>(() => second.Next(client));
            Assert.Throws<HttpClientException>(() => second.Last(client));
        }

        [Fact]
        public void TraverseToFollowsNextAndSelfLinks()
        {
            ResourceState list = (ResourceState)Get("list1.xhtml").State;
            // rob3 sits on the second page, so TraverseTo has to page forward and then follow
            // rob3's self link, which leads to a page with a robots link. A name on no page throws
            // ResourceNotFoundException, while rob2, which is listed, is refused with
            // InvalidResourceException.
            Assert.Equal("list1.xhtml", list.TraverseTo(client, "rob3").GetLink("robots").Href);
            Assert.Throws<ResourceNotFoundException>(() => list.TraverseTo(client, "nope"));
            Assert.Throws<InvalidResourceException>(() => list.TraverseTo(client, "rob2"));
        }

        [Fact]
        public void SelectRefusesAnOptionNotOffered()
        {
            SelectFormField mode = new SelectFormField("mode");
            mode.AddOption(new SelectFormField.Option("auto", true));
            mode.AddOption(new SelectFormField.Option("manual"));
            // An option with a null value is accepted, and an unoffered value such as fast is
            // refused. Selecting manual then replaces the initially selected auto.
            mode.AddOption(new SelectFormField.Option(null));
            Assert.Throws<SelectFormField.InvalidOptionException>(() => mode.SetSelectedOption("fast"));
            mode.SetSelectedOption("manual");
            Assert.Equal("manual", mode.GetSelectedOption());
        }

        [Fact]
        public void ToFormDataEncodesSpacesAmpersandsAndRepeatedNames()
        {
            NameValueCollection pairs = new NameValueCollection { { "a b", "x&y" }, { "n", "1" }, { "n", "2" } };
            // NameValueCollection joins the two n values as "1,2", which encodes to 1%2c2. "a b"
            // becomes a+b and "x&y" becomes x%26y.
            Assert.Equal("a+b=x%26y&n=1%2c2", client.ToFormData(pairs));
        }

        [Fact]
        public void ParametersOverrideTheEntity()
        {
            // The entity given at creation holds until a parameter is added, after which GetEntity
            // returns the parameter collection.
            IRequest request = client.CreateRequest("x", "body");
            Assert.Equal("body", request.GetEntity());
            request.AddParameter("a", "1");
            Assert.Equal("1", ((NameValueCollection)request.GetEntity())["a"]);
        }

        [Fact]
        public void FactoriesDecodeBase64Credentials()
        {
            string user = Convert.ToBase64String(Encoding.UTF8.GetBytes("operator"));
            string password = Convert.ToBase64String(Encoding.UTF8.GetBytes("secret"));
            foreach (HttpClientFactory factory in new HttpClientFactory[] { new MockHttpClientFactory(), new NetHttpClientFactory() })
            {
                IHttpClient made = factory.CreateHttpClient("localhost", 80, user, password);
                Assert.Equal("operator", made.GetUserName());
                Assert.Equal("secret", made.GetPassword());
                // Both factories decode their user and password from Base64; '@' is outside the
                // Base64 alphabet, so "user@robot" makes the decoding throw FormatException.
                Assert.Throws<FormatException>(() => factory.CreateHttpClient("localhost", 80, "user@robot", password));
            }
        }
    }
}
