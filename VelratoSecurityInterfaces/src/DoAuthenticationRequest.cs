using System;
using System.Collections.Generic;
using Velrato.Core.Interfaces;
namespace Velrato.Security.Interfaces
{
    /// <summary>
    /// A request to the authentication service that represents the credentials to authenticate. 
    /// </summary>
    [Serializable]
    public class DoAuthenticationRequest : IRequest
    {
        /// <summary>
        /// The setter accepts any dictionary, including null.
        /// </summary>
        private IDictionary<string,object> authenticationArguments;
        /// <summary>
        /// The argument of the authentication request.
        /// </summary>
        public IDictionary<string, object> AuthenticationArguments
        {
            get { return authenticationArguments; }
            set { authenticationArguments = value; }
        }
        /// <summary>
        /// Dictionary.Add throws ArgumentException when two arguments share a key, so each key may
        /// appear only once; a null key throws too, and passing no arguments leaves the dictionary
        /// empty.
        /// </summary>
        public DoAuthenticationRequest(params KeyValuePair<string,object>[] args)
        {
            AuthenticationArguments = new Dictionary<string,object>();
            foreach (var arg in args)
            {
                AuthenticationArguments.Add(arg.Key,arg.Value);
            }
        }
    }
}
