using System.Linq;
using System.Xml;
using System.Windows.Markup;
using Velrato.Core.Interfaces;
using System.Windows;

namespace Velrato.Configuration
{
    public class RequestHandlerLoader
    {
        public static IRequestHandler[] Load(string xamlFile)
        {
            // A root that is not a ResourceDictionary gives null here, so the loop below throws.
            ResourceDictionary xaml;
            using (XmlReader reader = XmlReader.Create(xamlFile))
            {
                xaml = XamlReader.Load(reader) as ResourceDictionary;
            }

            // Dictionary order decides which collection counts as first; any later collections are
            // ignored.
            foreach (var itm in xaml.Values)
            {
                if (itm is RequestHandlerCollection)
                {
                    return (itm as RequestHandlerCollection).Handlers.ToArray();
                }
            }
            // An empty array, not null, when no RequestHandlerCollection is declared.
            return new Velrato.Core.Interfaces.IRequestHandler[] { };
        }
    }
}
