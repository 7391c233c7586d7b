  /*
   * Declares an empty serializable request type that adds nothing to RequestIfc.
   */
  using Velrato.Core.Interfaces;

namespace Solbeno.Services.Interfaces.Requests
{
    [System.Serializable]
    public class SetupServicesRequest : RequestIfc
    {
    }
}
