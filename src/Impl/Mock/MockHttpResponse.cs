using System;
using System.IO;
using System.Text;

namespace RobHttpLib.DRAVEVIO.Robotics.Client.Impl.Mock
{   
    /// <summary>
    /// A simple mocked HttpResponse that can read content from
    /// a file; used for testing to make sure that deserialization
    /// is complete and correct.
    /// </summary>
    public class MockHttpResponse : RobDefaultResponse
    {
        private String filename;
        private Boolean returnZeroContentLength = false;
        private Boolean returnInvalidContentLength = false;
        public MockHttpResponse(String filename)
        {
            // A leading slash is dropped here, so every call reads a path like /a.xml as a.xml.
            if (filename != null && filename.StartsWith("/"))
                filename = filename.Substring(1);
            this.filename = filename;
        }

        public override Status GetStatus()
        {
            // These test names are checked before the file system, so they never have to exist as
            // files.
            if (filename.Equals("no_content_test"))
            {
                return Status.HTTP_NO_CONTENT;//mock: 204 if no content needs to be returned
            }

            //The following mainly is for unit test purposes.
            if (filename.Equals("zero_content_length_test"))
            {
                // The flag is only set here, so GetHeader reports the forced Content-Length only
                // after GetStatus has been called. The status itself stays 404.
                returnZeroContentLength = true;
            }
            else if (filename.Equals("invalid_content_length_test"))
            {
                returnInvalidContentLength = true;
            }
            else
            {
                if (File.Exists(filename))
                {
                    return Status.HTTP_OK;//mock: 200 if the request "file" exists
                }
            }

            //mock: 404 if non-existing files are requested.
            return Status.HTTP_NOT_FOUND;
        }

        public override Stream GetEntityStream()
        {
            return File.OpenRead(filename);
        }

        public override String GetEntityString()
        {
            // A leading slash is dropped so that a path like /a.xml reads a.xml relative to the
            // working directory. The trimmed name stays in the field for later calls.
            if (filename.StartsWith("/"))
                filename = filename.Substring(1);
            StringBuilder bldr = new StringBuilder();
            StreamReader reader = File.OpenText(filename);
            String strLine = null;
            // ReadLine strips line breaks, so the result is all lines joined with no separator.
            while ((strLine = reader.ReadLine()) != null)
            {
                bldr.Append(strLine);
            }
            reader.Close();
            return bldr.ToString();
        }

        public override bool IsHttpOK()
        {
            if (File.Exists(filename))
            {
                return true;
            }

            return false;
        }

        public override bool IsError()
        {
            if (File.Exists(filename))
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        public override string GetHeader(string headername)
        {
            if (headername.Equals("Content-Type"))
            {
                return "application/xhtml+xml";
            }

            if (headername.Equals("Content-Length"))
            {
                // When neither test flag is set, control falls through to the real file length
                // below.
                if (returnZeroContentLength)
                {
                    return "0";
                }
                else
                    if (returnInvalidContentLength)
                    {
                        return "xx";
                    }
            }
            
            if (headername.Equals("Content-Length"))
            {
                FileInfo fi = new FileInfo(filename);
                return fi.Length.ToString();
            }
            return null;
        }

        public override void consume()
        {
            //Nothing to release: the mock holds no connection
        }
    }
}
