/*
 * Stands in for the HTTP client in tests: GET returns a MockHttpResponse that treats the request
 * path as a local file name, with a leading slash dropped and resolved against the working
 * directory. PUT, POST, DELETE, HEAD and OPTIONS make no request and return null.
 */
using System;

namespace RobHttpLib.DRAVEVIO.Robotics.Client.Impl.Mock
{
    /// <summary>
    /// Simple mocked http client; will only do get requests
    /// and that on pre-existing files; used for testing that
    /// full deserialization works.
    /// </summary>
    public class MockHttpClient : RobDefaultHttpClient
    {
        public MockHttpClient(String host) : base(host, 80) {
        } 
        public override void Dispose()
        {
            //Nothing to do 
        }
        public MockHttpClient(String host, Int32 port) : base(host, port, null, null)
        {            
        }
        public MockHttpClient(String host, Int32 port, String username, String password) : base(host, port, username, password)
        {            
        }
       
        /// <summary>
        /// No network call is made here; a URL such as /state.xml becomes a response over the file
        /// state.xml.
        /// </summary>
        public override IResponse DoGet(String strUrl)
        {            
            return new MockHttpResponse(strUrl);
        }

        /// <summary>
        /// Callers get null for every verb except GET.
        /// </summary>
        public override IResponse DoPut(IRequest req)
        {
            return null;
        }

        public override IResponse DoPost(IRequest req)
        {
            return null;

        }

        public override IResponse DoDelete(String strUrl)
        {
            return null;

        }

        public override IResponse DoHead(String strUrl)
        {
            return null;

        }

        public override IResponse DoOptions(String strUrl)
        {
            return null;

        }

        /// <summary>
        /// The response carries a null file name, so no file is tied to it.
        /// </summary>
        public override IResponse CreateResponse()
        {
            return new MockHttpResponse(null);
        }
    }
}
