/*
 * Lists a statistics snapshot for every monitorable service registered with the diagnostics
 * locator. Clicking a row fetches a fresh snapshot from that row's service and shows its entries,
 * names, the type names of the services it references, and when it was collected.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using InterLinq.Services.Interface;
using Velrato.Core.Interfaces;
using Velrato.Diagnostics.Interfaces;
using Velrato.Services.Interfaces;
using Velrato.Services;

namespace InterLinq.Test.UI
{
    public partial class ServicesView : UserControl
    {
        IServiceLocatorService m_serviceLocator;
        MonitorableServiceIfc[] m_availableServices;

        private ServicesView()
        {
            InitializeComponent();
        }

        public ServicesView(IServiceLocatorService serviceLocator) : this()
        {
            Check.ArgumentNotNull(serviceLocator, "serviceLocator");
            m_serviceLocator = serviceLocator;
            m_availableServices = serviceLocator.GetRegisteredService<DiagnosticsServiceLocatorServiceIfc>().GetAllRegisteredServices<MonitorableServiceIfc>();

            // Select is deferred, so CollectAndGetServiceStatistics runs when the list enumerates
            // this sequence, and runs again if it is enumerated again.
            m_items.ItemsSource = m_availableServices.Select(x => x.CollectAndGetServiceStatistics());
        }

        private void m_items_MouseUp(object sender, MouseButtonEventArgs e)
        {
            var value = m_items.SelectedItem as ServiceStatistics;
            // Cleared first, so a click that selects nothing leaves the detail lists empty.
            m_detailItems.ItemsSource = null;
            m_dependencies.ItemsSource = null;

            if (value == null)
            {
                return;
            }

            // Replaces the listed snapshot with a new one, so the details show current values.
            value = value.UnderlyingService.CollectAndGetServiceStatistics();
            
            m_detailItems.ItemsSource = value.ServiceStatisticEntries;
            m_name.Content = value.ServiceName;
            m_friendlyName.Content = value.FriendlyServiceName;
            // Shows the runtime type name of each referenced service, not a service name.
            m_dependencies.ItemsSource = value.ReferencedServices.Select(x => x.GetType().Name);
            m_time.Content = value.CollectedDate;
        }
    }
}
