/*
 * Holds one parsed authentication challenge: the scheme word, its name/value parameters and the
 * URI of the request that was challenged, all fixed at construction and read by the authentication
 * handlers.
 */
using System;
using System.Collections.Generic;

namespace CalbeTia
{
    internal class AuthenticateParams : IAuthenticateParams
    {
        private readonly string m_athenticateType;
        private readonly IDictionary<string, string> m_athenticateParams;
        private readonly Uri m_requestUri;

        /// <summary>
        /// All three arguments are required, and the dictionary is kept by reference rather than
        /// copied, so later changes to it show through the indexer.
        /// </summary>
        public AuthenticateParams(string athenticateType, IDictionary<string, string> parameters, Uri requestUri)
        {
            if (athenticateType == null)
            {
                throw new ArgumentNullException("athenticateType");
            }

            if (parameters == null)
            {
                throw new ArgumentNullException("parameters");
            }

            if (requestUri == null)
            {
                throw new ArgumentNullException("requestUri");
            }

            m_athenticateType = athenticateType;
            m_athenticateParams = parameters;
            m_requestUri = requestUri;
        }

        public string AthenticateType
        {
            get { return m_athenticateType; }
        }

        /// <summary>
        /// Reads straight from the dictionary, so an absent name raises KeyNotFoundException;
        /// callers test optional names with ContainsParam first.
        /// </summary>
        public string this[string name]
        {
            get
            {
                return m_athenticateParams[name];
            }
        }

        public bool ContainsParam(string name)
        {
            return m_athenticateParams.ContainsKey(name);
        }

        public Uri RequestUri
        {
            get { return m_requestUri; }
        }

    }
}
