/*
 * Declares two contracts used for digest authentication: one exposes an authenticate type, named
 * parameters and the request URI, and the other turns a NetworkCredential into a header string and
 * returns whether it succeeded.
 */
using System;

namespace CalbeTia
{
    using System.Net;
    using RobHttpLib.DRAVEVIO.Robotics.Client.Impl.DigestClient;

    #region Digest Authentication Strategies

    interface IAuthenticateParams
    {
        string AthenticateType { get; }
        string this[string name] { get; }       
        bool ContainsParam(string name);
        Uri RequestUri { get; }
    }
    #endregion

    #region Authentication Handlers

    interface IAuthenticationHandler
    {
        bool GetAuthorizationHeader(NetworkCredential credential, out string header);    
    }
    #endregion
}
