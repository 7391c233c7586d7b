/*
 * Browses the product query page by page and edits products through change-tracking services.
 * DoASearch builds an AsnychPagedCollection that pulls the total from GetElementCounts and windows
 * of rows from GetElements, then places the scroll bar on the first name that matches the search
 * text. Scroll bar changes make the collection view a new start index. The Save, Delete, New and
 * Commit handlers act on the product last clicked in the list, and each then rebinds the
 * pending-change list. Every query runs against m_data anew.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Velrato.Diagnostics.Interfaces;
using InterLinq.Test.UI;
using Velrato.Core.Interfaces;
using Solbeno.Services.Interfaces;

namespace InterLinq.Test.UI
{
    /// <summary>
    /// Interaction logic for ProductsView.xaml
    /// </summary>
    public partial class ProductsView : UserControl
    {
        public const int ViewSize = 25;
        private IQueryable<IProduct> m_data;
        private string m_searchValue;
        private AsnychPagedCollection<IProduct> m_pagedEntries;
        private IProduct m_selectedProduct;
        private IServiceLocatorService m_serviceLocator;
        private object m_query = 1;
        
        
        private ProductsView()
        {
            InitializeComponent();
        }

        public ProductsView(IQueryable<IProduct> data, IServiceLocatorService serviceLocator) : this()
        {
            Check.ArgumentNotNull(data, "data");

            m_data = data;
            DoASearch();

            m_serviceLocator = serviceLocator;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            DoASearch();
        }

        private void DoASearch()
        {
            m_searchValue = m_searchInput.Text;

            // A new paged collection is built on every search, so the count and the bound elements
            // are read fresh from m_data each time.
            m_pagedEntries = new AsnychPagedCollection<IProduct>(ViewSize, this.Dispatcher, GetElementCounts, GetElements);
            m_count.Content = m_pagedEntries.MaxElements;
            m_items.ItemsSource = m_pagedEntries.Elements;
            m_scrollBar.Maximum = m_pagedEntries.MaxElements;
            m_scrollBar.SmallChange = 1;
            // One click on the scroll track moves by a whole page of ViewSize rows.
            m_scrollBar.LargeChange = ViewSize;
            
            // The lambda captures this local rather than the control, so the query sees only the
            // search string.
            var searchValue = m_searchValue;
            var firstMatch = m_data.OrderBy(z => z.Name).Where(p => p.Name.Contains(searchValue)).FirstOrDefault();
            if (firstMatch == null)
            {
                m_scrollBar.Value = 0;
            }
            else
            {
                // The match's position in name order is the number of names less than or equal to
                // it, minus one. For example, with names A, B and C and a search for "B", two
                // names compare <= "B", so the index is 1. If several products share that name,
                // the index lands on the last of them.
                int matchIndex = m_data.Where(p => p.Name.CompareTo(firstMatch.Name) <= 0).Count()-1;
                // Setting Value raises ScrollBar_ValueChanged, which scrolls the paged view to
                // this row.
                m_scrollBar.Value = matchIndex;
            }
        }

        private int GetElementCounts()
        {
            return m_data.Count();
        }

        /// <summary>
        /// Returns rows keyed by their absolute position, from inclusive and to exclusive. For
        /// example, from 25 to 50 gives keys 25 to 49, or fewer near the end. The ordering by Name
        /// must match the one DoASearch uses, or the scroll index and the rows would disagree.
        /// </summary>
        private Dictionary<int, object> GetElements(int from, int to)
        {
            Dictionary<int, object> entries = new Dictionary<int, object>();

            int i = from;
            foreach (var item in m_data.OrderBy(p=>p.Name)
                .Skip(from)
                .Take(to - from))
            {
                entries.Add(i, item);
                i++;
            }
            return entries;
        }

        private void ScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The cast truncates a fractional scroll position to a whole start row.
            m_pagedEntries.View((int)m_scrollBar.Value);
        }

        private void Button_Save(object sender, RoutedEventArgs e)
        {
            if ((m_selectedProduct != null))
            {
                // Only the in-memory Name is assigned here; nothing is persisted until Commit.
                m_selectedProduct.Name = m_name.Text;
            }
            ReloadChangeSets();
        }

        private void Button_Delete(object sender, RoutedEventArgs e)
        {
            // Only InterLinqProduct instances are queued for deletion; other IProduct values are
            // ignored.
            if((m_selectedProduct as InterLinqProduct) != null && m_serviceLocator != null)
            {
                m_serviceLocator.GetRegisteredService<IChangeTrackingStorageService>().CurrentDepositedObjectsShouldDeleted.Add(m_selectedProduct);
            }
            ReloadChangeSets();
        }

        private void Button_New(object sender, RoutedEventArgs e)
        {
            if (m_serviceLocator != null)
            { 
            // Queues the currently selected product object to be added.
            m_serviceLocator.GetRegisteredService<IChangeTrackingStorageService>().CurrentDepositedObjectsHaveToBeAdded.Add(m_selectedProduct);
            }
            ReloadChangeSets();
        }

        private void m_items_MouseUp(object sender, MouseButtonEventArgs e)
        {
            m_selectedProduct = m_items.SelectedValue as IProduct;
            
            // Cleared first, so a click that selects no product leaves no stale name behind.
            m_name.Text = string.Empty;
            if (m_selectedProduct != null)
            {
                m_name.Text = m_selectedProduct.Name;
            }
        }

        private void ReloadChangeSets()
        {
            if (m_serviceLocator != null)
            { 
            // Rebinds the list with a new snapshot of all pending changes.
            m_ChangeSetItems.ItemsSource = m_serviceLocator.GetRegisteredService<IChangeHandlerDiagnosticsService>().GetAllPendingChanges();
            }
        }

        private void Button_Commit(object sender, RoutedEventArgs e)
        {
            if (m_serviceLocator != null)
            { 
            // After submitting, ReloadChangeSets shows whatever changes are still pending.
            m_serviceLocator.GetRegisteredService<IChangeHandlerService>().SubmitChanges();
            }
            ReloadChangeSets();
        }
    }
}
