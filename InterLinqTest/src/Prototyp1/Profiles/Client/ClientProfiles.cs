/*
 * Builds WPF-based profile load requests that all use the profile id "Profile" and differ only in
 * the XAML resource file they name. A caller picks one of these requests by the file it loads.
 */
using Velrato.Profiles;
using Velrato.Profiles.WPF;

namespace Prototyp1.Profiles.Client
{
    public class ClientProfiles
    {
        /// <summary>
        /// Each of these methods creates a new request on every call, so a caller can change the
        /// returned object without affecting later calls.
        /// </summary>
        public static ProfileLoadRequest GetCacheLessProfile()
        {
            WpfBasedProfileLoadRequest request = new WpfBasedProfileLoadRequest();
            request.ResourceFileName = "CachelessProfile.xaml";
            request.ProfileId = "Profile";
            return request;
        }

        public static ProfileLoadRequest GetLazyLoadProfile()
        {
            WpfBasedProfileLoadRequest request = new WpfBasedProfileLoadRequest();
            request.ResourceFileName = "CacheBasedLazyLoadProfile.xaml";
            request.ProfileId = "Profile";
            return request;
        }

        public static ProfileLoadRequest GetCacheBasedProfile()
        {
            WpfBasedProfileLoadRequest request = new WpfBasedProfileLoadRequest();
            request.ResourceFileName = "CacheBasedProfile.xaml";
            request.ProfileId = "Profile";
            return request;
        }

        public static ProfileLoadRequest GetSecurityBasedCacheBasedLazyLoadProfile()
        {
            WpfBasedProfileLoadRequest request = new WpfBasedProfileLoadRequest();
            request.ResourceFileName = "SecurityBasedCacheBasedLazyLoadProfile.xaml";
            request.ProfileId = "Profile";
            return request;
        }
    }
}
