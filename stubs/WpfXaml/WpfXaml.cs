// Stand-in for the two WPF types that RequestHandlerLoader and the profile loader use
// (WPF does not exist under Mono): a ResourceDictionary whose Values are its entries, and
// XamlReader.Load handing on to System.Xaml.
using System.Collections;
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
            return XamlServices.Load(reader);
        }
    }
}
