/*
 * Wraps an observable list of request handlers for XAML, where child elements written inside the
 * tag are added to Handlers.
 */
using System.Collections.ObjectModel;
using System.Windows.Markup;
using Velrato.Core.Interfaces;
using System.ComponentModel;

namespace Velrato.Configuration
{
    [DefaultProperty("Handlers")]
    [ContentProperty("Handlers")]
    public class RequestHandlerCollection
    {
        private ObservableCollection<IRequestHandler> handlers;
        public ObservableCollection<IRequestHandler> Handlers
        {
            get { return handlers; }
            set { handlers = value; }
        }

        public RequestHandlerCollection()
        {
            // Starts with an empty list so XAML content can be added to it.
            this.Handlers = new ObservableCollection<IRequestHandler>();
        }
    }
}
