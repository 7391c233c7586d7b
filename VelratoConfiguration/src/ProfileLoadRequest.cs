using System;
using System.Windows;
using System.Windows.Markup;
using System.Xml;
using Velrato.Core.Interfaces;
using Velrato.Diagnostics.Interfaces;

namespace Velrato.Profiles
{
    /// <summary>
    /// Asks an engine to load the profile with this id: its services and process chains are
    /// registered in the engine's locator.
    /// </summary>
    [Serializable]
    public class ProfileLoadRequest : IRequest
    {
        public string ProfileId { get; set; }
    }
}

namespace Velrato.Profiles.WPF
{
    using Velrato.Profiles;

    /// <summary>
    /// A profile kept in a XAML resource dictionary; every entry is a service to register, a
    /// process chain executor among them.
    /// </summary>
    [Serializable]
    public class WpfBasedProfileLoadRequest : ProfileLoadRequest
    {
        public WpfBasedProfileLoadRequest()
        {
        }

        public WpfBasedProfileLoadRequest(string profileId, string resourceFileName)
        {
            ProfileId = profileId;
            ResourceFileName = resourceFileName;
        }

        public string ResourceFileName { get; set; }
    }

    public class WpfBasedProfileLoadRequestHandler : RequestHandler<WpfBasedProfileLoadRequest>
    {
        protected override object OnProcessRequest(WpfBasedProfileLoadRequest request, IServiceLocatorService serviceLocator)
        {
            Logger.WriteInformation("Load profile " + request.ProfileId + " from " + request.ResourceFileName);
            var profile = XamlReader.Load(XmlReader.Create(request.ResourceFileName)) as ResourceDictionary;
            Check.AssertException(profile != null, "the profile " + request.ResourceFileName + " has to be a ResourceDictionary");

            var registration = (ServiceRegistrationServiceIfc)serviceLocator;
            foreach (var service in profile.Values)
            {
                registration.RegisterService(service);
            }
            return true;
        }
    }
}
