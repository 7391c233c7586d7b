/*
 * Lists all products sorted by name, one page at a time, with a scrollbar choosing the first row
 * shown. Each search builds a new AsnychPagedCollection fed by two callbacks. GetElementCounts
 * supplies the total, and GetElements supplies a map from row index to product for a range of
 * rows. The search text does not filter the list. It only moves the scrollbar to the row of the
 * first name, in name order, that contains the text. Moving the scrollbar passes its row to View.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Velrato.Diagnostics.Interfaces;
using InterLinq.Test.DH;
using System.Collections.Generic;
using System.Linq;

namespace InterLinq.Test.UI
{
    /// <summary>
    /// Interaction logic for PagedProductsView.xaml
    /// </summary>
	public partial class PagedProductsView : UserControl
	{
        public const int ViewSize = 15;
        public const int INIT = -1;
        public const int CACHED_FACTOR = 8;

        object m_query = 1;
		LinqToSQLDataContext m_data;
        string m_searchValue;
	    AsnychPagedCollection<IProduct> m_pagedEntries;
	    private PagedProductsView()
		{
			InitializeComponent();

		}

        public PagedProductsView(LinqToSQLDataContext data)
            :this()
        {
            global::Velrato.Diagnostics.Interfaces.Check.ArgumentNotNull(data, "data");

            m_data = data;

            DoASearch();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            DoASearch();
        }

	    private void DoASearch()
	    {
            // Stored in a field because the query lambdas below read m_searchValue.
            m_searchValue = m_searchInput.Text;

            // Each search replaces the paged collection, so rows from an earlier search are not
            // reused.
            m_pagedEntries = new AsnychPagedCollection<IProduct>(ViewSize, this.Dispatcher, GetElementCounts, GetElements);
            m_count.Content = m_pagedEntries.MaxElements;

            m_items.ItemsSource = m_pagedEntries.Elements;

            // The scrollbar range runs from 0 to the total product count, one unit per row.
            m_scrollBar.Maximum = m_pagedEntries.MaxElements;
            m_scrollBar.SmallChange = 1.0;
            m_scrollBar.LargeChange = PagedProductsView.ViewSize;

            // The match is the alphabetically first product whose name contains the text. When
            // nothing matches, the view goes back to row 0.
            var firstMatch = m_data.Products.OrderBy(z => z.Name).Where(p => p.Name.Contains(m_searchValue)).FirstOrDefault();
            if (firstMatch == null)
            {
                m_scrollBar.Value = 0;
            }
            else
            {
                // The row is the number of products whose name sorts before the match. With names
                // A, B, C and match B the row is 1; with two products named B it is still 1, the
                // first of them.
                int firstMatchRow = m_data.Products.Where(p => p.Name.CompareTo(firstMatch.Name) < 0).Select(p => new { p, One = 1 }).Count();
                m_scrollBar.Value = firstMatchRow;
            }
	    }

        private int GetElementCounts()
        {
            return m_data.Products.OrderBy(p => p.Name).Count();
        }

        private Dictionary<int, object> GetElements(int from, int to)
        {
            Dictionary<int, object> results = new Dictionary<int, object>();
            // The upper bound is exclusive. For from 15 and to 30, rows 15 to 29 come back keyed
            // 15 to 29, and fewer come back near the end of the table. If to is not above from,
            // the result is empty.
            var page = m_data.Products.OrderBy(p => p.Name).Skip(from).Take(to - from);
            int pos = from;
            foreach (var product in page)
            {
                results.Add(pos, product);
                pos++;
            }
            return results;
        }

        private void ScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The cast truncates, so a value of 3.7 shows from row 3. Setting Value in DoASearch
            // also goes through here.
            m_pagedEntries.View((int) m_scrollBar.Value);
        }
	}
}
