// Stand-in for the two WPF types that RequestHandlerLoader and the profile loader use
// (WPF does not exist under Mono): a ResourceDictionary whose Values are its entries, and
// XamlReader.Load handing on to System.Xaml.
using System;
using System.Collections;
using System.Reflection;
using System.Xaml;
using System.Xml;

[assembly: System.Windows.Markup.XmlnsDefinition("http://schemas.microsoft.com/winfx/2006/xaml/presentation", "System.Windows")]

namespace System.Windows
{
    public class ResourceDictionary : Hashtable
    {
    }
}

namespace System.Windows.Markup
{
    public static class XamlReader
    {
        public static object Load(XmlReader reader)
        {
            return XamlServices.Load(new XamlXmlReader(reader, new SchemaContext()));
        }

        /// <summary>
        /// Mono's System.Xaml fails on every assembly in its scope once WindowsBase is loaded (which
        /// maps one CLR namespace to several XML namespaces), so its scope is this assembly only and
        /// clr-namespace types are looked up here.
        /// </summary>
        private class SchemaContext : XamlSchemaContext
        {
            public SchemaContext()
                : base(new[] { typeof(ResourceDictionary).Assembly })
            {
            }

            protected override XamlType GetXamlType(string xamlNamespace, string name, params XamlType[] typeArguments)
            {
                // clr-namespace:Namespace;assembly=Assembly
                if (xamlNamespace.StartsWith("clr-namespace:"))
                {
                    string[] parts = xamlNamespace.Substring("clr-namespace:".Length).Split(new[] { ";assembly=" }, StringSplitOptions.None);
                    Type type = Assembly.Load(parts[1]).GetType(parts[0] + "." + name);
                    if (type != null)
                    {
                        return GetXamlType(type);
                    }
                }
                return base.GetXamlType(xamlNamespace, name, typeArguments);
            }
        }
    }
}
