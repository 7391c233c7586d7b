/*
 * A view that shows a product list under a title. The constructor rejects null arguments before
 * building the UI, and the button re-binds the same list.
 */
using Velrato.Diagnostics.Interfaces;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace InterLinq.Test.UI
{
    public partial class RawProducts
    {
        public RawProducts(IList<IProduct> products, string title)
        {
			Check.ArgumentNotNull(products, "products");
			Check.ArgumentNotNull(title, "title");

            InitializeComponent();

            m_title.Content = title;
            m_viewRaw.ItemsSource = products;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Clearing ItemsSource and setting it back makes the view rebuild its items from the
            // current list contents.
            var itemsSource = m_viewRaw.ItemsSource;
            m_viewRaw.ItemsSource = null;
            m_viewRaw.ItemsSource = itemsSource;
        }
    }
}
