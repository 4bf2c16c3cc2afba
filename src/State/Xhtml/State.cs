using System;
using System.Collections.Generic;

namespace RobHttpLib.DRAVEVIO.Robotics.Client.State.Xhtml
{
    /// <summary>
    /// Base class that represents the parsed Xhtml pages
    /// containing state of the service provider
    /// </summary>
    public abstract class State
    {
        /// <summary>
        /// Navigation links are keyed by rel and other links by class name. A later link with the
        /// same key replaces the earlier one.
        /// </summary>
        private Dictionary<string, Link> navigationLinks = new Dictionary<string, Link>();
        private Dictionary<string, Link> links = new Dictionary<string, Link>();

        public Link  Self { get; set; }

        public void AddNavigationLink(Link link)
        {
            // Throws if Relation is null; the parser only adds navigation links found by rel, so
            // they have one.
            navigationLinks[link.Relation] = link;
        }

        public Boolean HasNext()
        {
            return navigationLinks.ContainsKey("next");
        }

        public Boolean HasPrevious()
        {
            return navigationLinks.ContainsKey("previous");
        }

        public Boolean HasFirst()
        {
            return navigationLinks.ContainsKey("first");
        }

        public Boolean HasLast()
        {
           return navigationLinks.ContainsKey("last");
        }

        /// <summary>
        /// Fetches the next state in a navigation sequence by calling GET
        /// on the next resource
        /// </summary>
        /// <returns></returns>
        public IResponse Next(IHttpClient client)
        {
            if (this.HasNext())
            {
                return client.DoGet(navigationLinks["next"].Href);
            }
            // Callers should check HasNext first, because a missing link throws instead of
            // returning null.
            throw new HttpClientException("No 'next' Navigation link available in representation");
        }

        /// <summary>
        /// Fetches the previous state in a navigation sequence by calling GET
        /// on the previous resource
        /// </summary>
        /// <returns></returns>
        public IResponse Previous(IHttpClient client)
        {
            if (this.HasPrevious())
            {
                return client.DoGet(navigationLinks["previous"].Href);
            }
            throw new HttpClientException("No 'previous' Navigation link available in representation");
        }

        /// <summary>
        /// Fetches the first state in a navigation sequence by calling GET
        /// on the first resource
        /// </summary>
        /// <returns></returns>
        public IResponse First(IHttpClient client)
        {
            if (this.HasFirst())
            {
                return client.DoGet(navigationLinks["first"].Href);
            }
            throw new HttpClientException("No 'first' Navigation link available in representation");
        }

        /// <summary>
        /// Fetches the last state in a navigation sequence by calling GET
        /// on the last resource
        /// </summary>
        /// <returns></returns>
        public IResponse Last(IHttpClient client)
        {
            if (this.HasLast())
            {
                return client.DoGet(navigationLinks["last"].Href);
            }
            throw new HttpClientException("No 'last' Navigation link available in representation");
        }

        public void AddLink(Link link)
        {
            // Links without a class name can't be keyed, so they are ignored.
            if (link.ClassName != null)
            {
                links[link.ClassName] = link;
            }
        }

        /// <summary>
        /// Gets the Link with the given class name, returns null if no Link
        /// with the correct name was found
        /// </summary>
        /// <param name="className"></param>
        /// <returns></returns>
        public Link GetLink(string className)
        {
            if (links.ContainsKey(className))
            {
                return links[className];
            }
            return null;
        }
        /// <summary>
        /// Gets all links contained in the ResourceState
        /// </summary>
        /// <returns>Collection containing all links</returns>
        public Dictionary<string, Link>.ValueCollection GetLinks()
        {
            return links.Values;
        }
    }
}
