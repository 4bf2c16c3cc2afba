using System;
using System.Collections.Generic;
using System.Linq;

namespace RobHttpLib.DRAVEVIO.Robotics.Client.State.Xhtml
{
    /// <summary>
    /// Represents a parsed Xhtml state page containing Resources
    /// </summary>
    public class ResourceState : State
    {
        /// <summary>
        /// Keyed by instance name, so duplicate titles keep the last resource and untitled
        /// resources are dropped.
        /// </summary>
        Dictionary<string, Resource> resources = new Dictionary<string, Resource>();

        public Link Action { get; set; }

        public Dictionary<string, Resource>.ValueCollection GetResources()
        {
            return resources.Values;
        }

        public void AddResource(Resource resource)
        {
            if (resource.InstanceName != null)
            {
                resources[resource.InstanceName] = resource;
            }
        }

        /// <summary>
        /// Gets a specific resource from the resourcestate
        /// </summary>
        /// <param name="instanceName">the unique id of the resource</param>
        /// <returns>The specific resource if present, otherwise null</returns>
        public Resource GetResource(string instanceName)
        {
            if (resources.ContainsKey(instanceName))
            {
                return resources[instanceName];
            }
            return null;
        }

        /// <summary>
        /// Follows a slash-separated path of instance names, one GET per segment. An empty path
        /// returns this state without any request.
        /// </summary>
        public ResourceState TraverseTo(IHttpClient client, string path)
        {
            if (String.IsNullOrEmpty(path)) return this;

            //Parse path into sigments
            string[] pathSegments = path.Split('/');

            return TraverseInternal(client, pathSegments, 0, this);
        }

        private ResourceState TraverseInternal(IHttpClient client, string[] segments, int index, ResourceState rstate)
        {
            if (segments.Length > index)
            {
                Resource resource = GetResource(client, rstate, segments[index]);

                // A resource without a self link ends the walk early and returns the current
                // state, even if segments remain.
                if (resource.Self == null)
                {
                    return rstate;
                }

                string href = resource.Self.Href;
                IResponse response = client.DoGet(href);
                if (response.IsHttpOK())
                {
                    index++;
                    State state = response.GetApplicationState().State;
                    if (state is ResourceState)
                    {
                        // Recursion depth equals the number of path segments.
                        rstate = TraverseInternal(client, segments, index, state as ResourceState);
                    }
                    else
                    {
                        throw new InvalidResourceException("'" + href + "' is not a valid resource");
                    }

                }
                else
                {
                    throw new ResourceNotFoundException("'" + segments[index] + "' resource not found");
                }
            }

            return rstate;

        }

        /// <summary>
        /// Gets the resource from the parsed resource state page.
        /// If the resource is not present, iterates navigation of the state beeing present.
        /// </summary>
        /// <param name="client">Http client used to follow links</param>
        /// <param name="rstate">Resource state to search in</param>
        /// <param name="segment">Name of resource to get</param>
        /// <returns>Resource from resource state or, resource state of present link</returns>
        private Resource GetResource(IHttpClient client, ResourceState rstate, string segment)
        {
            Resource resource = rstate.GetResource(segment);
            if (resource == null )
            {
                if (rstate.HasNext())
                {
                    IResponse response = rstate.Next(client);
                    if (response.IsHttpOK())
                    {
                        State state = response.GetApplicationState().State;
                        if (state is ResourceState)
                        {
                            resource = GetResource(client, state as ResourceState, segment);
                        }
                        else
                        {
                            throw new InvalidResourceException("Not a valid resource");
                        }
                    }
                    else
                    {
                        throw new ResourceNotFoundException("'" + segment + "' resource not found");
                    }
                }
                else
                {
                    throw new ResourceNotFoundException("'" + segment + "' resource not found");
                }
            }

            return resource;
        }
    }
}
