using System;
using System.Collections.Generic;
using System.Linq;

namespace RobHttpLib.DRAVEVIO.Robotics.Client.State.Xhtml
{
    /// <summary>
    /// Resource is contained in a ResourceState and
    /// contains if applicable links and a collection
    /// of properties
    /// </summary>
    public class Resource
    {
        /// <summary>
        /// Properties are keyed by span class, so a repeated class keeps only the last value.
        /// </summary>
        Dictionary<string, ResourceProperty> properties = new Dictionary<string, ResourceProperty>();
        Dictionary<string, Link> links = new Dictionary<string, Link>();

        public Link Action { get; set; }
        public Link Self { get; set; }

        public string TypeName { get; set; }
        public string InstanceName { get; set; }

        public void AddLink(Link link)
        {
            // Throws on a null class name; the parser only calls this for links that have a class.
            links[link.ClassName] = link;
        }

        public Dictionary<string, Link>.ValueCollection GetLinks()
        {
            return links.Values;
        }

        /// <summary>
        /// Gets a specific link from this resource
        /// </summary>
        /// <param name="className">a unique identifier for the link</param>
        /// <returns>The link if present, otherwise null</returns>
        public Link GetLink(string className)
        {
            if (links.ContainsKey(className))
            {
                return links[className];
            }
            return null;
        }

        /// <summary>
        /// Adds a property to this resource
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public void AddProperty(string name, string value)
        {
            ResourceProperty property = new ResourceProperty(name, value);
            properties[name] = property;
        }

        /// <summary>
        /// gets all properties in the form of a collection
        /// </summary>
        /// <returns>collection of resource propertys</returns>
        public Dictionary<string,ResourceProperty>.ValueCollection GetResourceProperties()
        {
            return properties.Values;
        }

        /// <summary>
        /// Gets a specific ResourceProperty from this resource
        /// </summary>
        /// <param name="name">a unique identifier for the property</param>
        /// <returns>The ResourceProperty if present, otherwise null</returns>
        public ResourceProperty GetResourceProperty(string name)
        {
            if (properties.ContainsKey(name))
            {
                return properties[name];
            }
            return null;
        }
    }

    /// <summary>
    /// Contains a spans value from the Xhtml parsing
    /// </summary>
    public class ResourceProperty
    {
        public ResourceProperty(string name, string value)
        {
            TypeName = name;
            Value = value;
        }

        public string TypeName { get; set; }
        public string Value { get; set; }
    }
}
