/*
 * Reads a XAML file as a resource dictionary and returns the handlers of a
 * RequestHandlerCollection among its values, or an empty array if none is found.
 */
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
            ResourceDictionary resources;
            using (XmlReader reader = XmlReader.Create(xamlFile))
            {
                resources = XamlReader.Load(reader) as ResourceDictionary;
            }

            // Only the first collection met while enumerating is used; any later ones are ignored.
            foreach (var item in resources.Values)
            {
                if (item is RequestHandlerCollection)
                {
                    return (item as RequestHandlerCollection).Handlers.ToArray();
                }
            }
            return new Velrato.Core.Interfaces.IRequestHandler[] { };
        }
    }
}
