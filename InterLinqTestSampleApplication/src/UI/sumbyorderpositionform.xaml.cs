/*
 * Lists per-order-position sums. When a service locator is given, the user can submit changes
 * through the IChangeHandlerService it holds.
 */
using System.Windows;
using System.Windows.Controls;
using Velrato.Diagnostics.Interfaces;
using Velrato.Core.Interfaces;
using Solbeno.Services.Interfaces;

namespace InterLinq.Test.UI
{
    /// <summary>
    /// Interaction logic for SumByOrderPositionForm.xaml
    /// </summary>
	public partial class SumByOrderPositionForm : UserControl
	{
        public IServiceLocatorService CorespondingDataContext { get; set; }

        public SumByOrderPositionForm(System.Collections.Generic.IList<global::InterLinq.Test.Views.SumByOrderPositionsView> view, IServiceLocatorService corespondingContext)
		{
            this.InitializeComponent();
            this.m_view.ItemsSource = view;

            // Without a locator, OnSubmitChanges would have no service to ask, so the button is
            // hidden. Hidden still keeps its layout space.
            if (corespondingContext == null)
            {
                m_submitChangesButton.Visibility = Visibility.Hidden;
            }
            CorespondingDataContext = corespondingContext;
		}

        private void OnSubmitChanges(object sender, RoutedEventArgs e)
        {
            // The change handler is looked up on every click, not cached.
            CorespondingDataContext.GetRegisteredService<IChangeHandlerService>().SubmitChanges();
        }
	}
}
