/*
 * Command-line walk through the robot list. The factory builds a client from host, port and
 * Base64-encoded user and password. Get fetches each page and turns any answer other than OK into
 * an HttpClientException. Main casts the parsed state to ResourceState or FormResourceState, reads
 * the robots, pages forward to rob3, follows its set-speed link to a form and fills it in. The
 * link must be read before its form page can be fetched, and the fields must be set before Submit.
 * The exit code is 2 for wrong usage, 1 for the three library failures caught, and 0 otherwise.
 */
using System;
using System.Text;
using RobHttpLib.DRAVEVIO.Robotics.Client;
using RobHttpLib.DRAVEVIO.Robotics.Client.State.Xhtml;
using RobHttpLib.DRAVEVIO.Robotics.Client.State.Xhtml.Forms;

namespace Example
{
    /// <summary>
    /// Lists the robots, walks to one on the second page of the list and sets its speed through its
    /// form. Usage: Example.exe host port user password
    /// </summary>
    public class Program
    {
        public static int Main(string[] args)
        {
            // Exactly four arguments are needed; any other count prints the usage and returns 2
            // without touching the network.
            if (args.Length != 4)
            {
                Console.Error.WriteLine("usage: Example.exe <host> <port> <user> <password>");
                return 2;
            }
            try
            {
                // The factory takes user and password Base64-encoded
                // (FactoriesDecodeBase64Credentials shows it decoding them), so the plain
                // arguments are encoded here first.
                IHttpClient client = new NetHttpClientFactory().CreateHttpClient(args[0], Int32.Parse(args[1]),
                    Convert.ToBase64String(Encoding.UTF8.GetBytes(args[2])), Convert.ToBase64String(Encoding.UTF8.GetBytes(args[3])));

                AppState app = Get(client, "robots.xhtml");
                Console.WriteLine("{0}: {1} {2}", app.Title, app.Status.Code, app.Status.Message);
                // Requires robots.xhtml to parse to a ResourceState; any other state type fails
                // this cast.
                ResourceState robots = (ResourceState)app.State;
                foreach (Resource robot in robots.GetResources())
                {
                    Print(robot);
                }

                // TraverseTo pages forward to the resource named rob3 and follows its self link,
                // as TraverseToFollowsNextAndSelfLinks shows; GetResource then reads rob3 from the
                // page it lands on.
                Resource rob3 = robots.TraverseTo(client, "rob3").GetResource("rob3");
                Console.WriteLine("Found on the next page:");
                Print(rob3);

                // The set-speed link must lead to a page that parses to a FormResourceState
                // holding a form of the same name.
                Form form = ((FormResourceState)Get(client, rob3.GetLink("set-speed").Href).State).GetForm("set-speed");
                form.GetFirstInputFormField("speed").Value = "50";
                ((SelectFormField)form.GetFormField("mode")).SetSelectedOption("manual");
                IResponse submitted = form.Submit(client);
                Console.WriteLine("Submitted: {0}", submitted.GetStatus().GetCode());
                // The response is consumed before the error check, so it is released on both
                // paths.
                submitted.consume();
                if (submitted.IsError())
                {
                    throw new HttpClientException("the form was refused");
                }
                // RobotWebServer stores a POST body under its path, so a GET of the action reads
                // back the urlencoded fields the form sent.
                Console.WriteLine("The server received: {0}", client.DoGet(form.Action).GetEntityString());
                return 0;
            }
            catch (Exception e) when (e is HttpClientException || e is ResourceNotFoundException || e is InvalidResourceException)
            {
                Console.Error.WriteLine("Failed: " + e.Message);
                return 1;
            }
        }

        /// <summary>
        /// The status code is read before consume so it is still available for the message; a 401
        /// is reported as a credentials problem.
        /// </summary>
        private static AppState Get(IHttpClient client, string url)
        {
            IResponse response = client.DoGet(url);
            if (!response.IsHttpOK())
            {
                int code = response.GetStatus().GetCode();
                response.consume();
                throw new HttpClientException(code == 401 ? "wrong user or password (401)" : String.Format("GET {0} answered {1}", url, code));
            }
            return response.GetApplicationState();
        }

        private static void Print(Resource resource)
        {
            Console.WriteLine("  {0} ({1})", resource.InstanceName, resource.TypeName);
            foreach (ResourceProperty property in resource.GetResourceProperties())
            {
                Console.WriteLine("    {0} = {1}", property.TypeName, property.Value);
            }
        }
    }
}
