/*
 * Shows a given product list under a title. A button rebinds the same list so the grid redraws
 * from its current contents.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Velrato.Diagnostics.Interfaces;

namespace InterLinq.Test.UI
{
    /// <summary>
    /// Interaction logic for RawProducts.xaml
    /// </summary>
	public partial class RawProducts : UserControl
	{
        public RawProducts(IList<IProduct> products, string title)
		{
            // Both arguments are checked before the XAML loads, so null fails before any control
            // exists.
            Check.ArgumentNotNull(products, "products");
            Check.ArgumentNotNull(title, "title");

			InitializeComponent();

            m_title.Content = title;
            m_viewRaw.ItemsSource = products;
		}

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var items = m_viewRaw.ItemsSource;
            // Clearing and restoring ItemsSource makes the control regenerate its items, which
            // shows edits the list never announced.
            m_viewRaw.ItemsSource = null;
            m_viewRaw.ItemsSource = items;
        }
	}
}
