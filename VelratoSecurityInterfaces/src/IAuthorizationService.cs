using System.Collections.Generic;
using Velrato.Core.Interfaces;
namespace Velrato.Security.Interfaces
{
    /// <summary> 
    /// A service that authorizes an Identity usually via their authenticationtoken to access the interface.
    /// This services is used to authorize both implicit static authorizations as well as dynamically
    /// authorization of Users.
    /// 
    /// Implicit dynamic authorizations (f.e. permissions of a user are determined by inheriting the role permissions)
    /// are done by the underlying ModelContext  of the Model.  
    /// </summary>
    public interface IAuthorizationService
    {
        /// <summary>
        /// Authorizes the current User or Client to execute the given PermissionUrl for a certain Model instance and/or other arguments.
        /// </summary>
        /// <param name="action">The resource that will be accessed.</param>
        /// <param name="args">Further arguments of the authorizationrequest.</param>
        /// <returns>True, if the authorization request is successfull.</returns>
        bool CheckAccess(string action, Dictionary<string, object> args);
    }
}
