// Stand-in for the two WPF types that RequestHandlerLoader and the profile loader use
// (WPF does not exist under Mono): a ResourceDictionary whose Values are its entries, and
// XamlReader.Load handing on to System.Xaml.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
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
        /// Mono's System.Xaml fails on WindowsBase's namespace declarations once WindowsBase is
        /// loaded, and then finds no type by its XAML namespace; so this context looks at every
        /// loaded assembly but WindowsBase and resolves the names itself: clr-namespace
        /// declarations by loading the named assembly, others through XmlnsDefinition.
        /// </summary>
        private class SchemaContext : XamlSchemaContext
        {
            public SchemaContext()
                : base(AppDomain.CurrentDomain.GetAssemblies().Where(a => a.GetName().Name != "WindowsBase"))
            {
            }

            protected override XamlType GetXamlType(string xamlNamespace, string name, params XamlType[] typeArguments)
            {
                foreach (var candidate in ClrNamespaces(xamlNamespace))
                {
                    Type type = candidate.Key.GetType(candidate.Value + "." + name);
                    if (type != null)
                    {
                        return GetXamlType(type);
                    }
                }
                return base.GetXamlType(xamlNamespace, name, typeArguments);
            }

            private IEnumerable<KeyValuePair<Assembly, string>> ClrNamespaces(string xamlNamespace)
            {
                const string clrNamespace = "clr-namespace:";
                const string assembly = ";assembly=";
                int at = xamlNamespace.IndexOf(assembly, StringComparison.Ordinal);
                if (xamlNamespace.StartsWith(clrNamespace, StringComparison.Ordinal) && at > 0)
                {
                    yield return new KeyValuePair<Assembly, string>(Assembly.Load(xamlNamespace.Substring(at + assembly.Length)),
                        xamlNamespace.Substring(clrNamespace.Length, at - clrNamespace.Length));
                    yield break;
                }
                foreach (var referenced in ReferenceAssemblies)
                {
                    foreach (XmlnsDefinitionAttribute definition in referenced.GetCustomAttributes(typeof(XmlnsDefinitionAttribute), false))
                    {
                        if (definition.XmlNamespace == xamlNamespace)
                        {
                            yield return new KeyValuePair<Assembly, string>(referenced, definition.ClrNamespace);
                        }
                    }
                }
            }
        }
    }
}
