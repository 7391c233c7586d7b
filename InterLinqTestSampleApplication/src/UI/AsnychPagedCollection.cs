using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows.Threading;

namespace InterLinq.Test.UI
{
    /// <summary>
    /// Shows one page of a long list: the page is fetched on a worker thread and put into Elements
    /// on the dispatcher's thread, so a slow query does not block the window.
    /// </summary>
    public class AsnychPagedCollection<T>
    {
        private readonly int m_pageSize;
        private readonly Dispatcher m_dispatcher;
        private readonly Func<int, int, Dictionary<int, object>> m_getElements;

        /// <summary>
        /// Counts the elements once and shows the first page.
        /// </summary>
        public AsnychPagedCollection(int pageSize, Dispatcher dispatcher, Func<int> getElementCount, Func<int, int, Dictionary<int, object>> getElements)
        {
            m_pageSize = pageSize;
            m_dispatcher = dispatcher;
            m_getElements = getElements;
            MaxElements = getElementCount();
            Elements = new ObservableCollection<T>();
            View(0);
        }

        public int MaxElements { get; private set; }

        public ObservableCollection<T> Elements { get; private set; }

        /// <summary>
        /// Replaces the shown elements by the page starting at the given index.
        /// </summary>
        public void View(int from)
        {
            ThreadPool.QueueUserWorkItem(delegate
            {
                Dictionary<int, object> page = m_getElements(from, Math.Min(from + m_pageSize, MaxElements));
                m_dispatcher.BeginInvoke(new Action(delegate
                {
                    Elements.Clear();
                    foreach (KeyValuePair<int, object> entry in page.OrderBy(p => p.Key))
                    {
                        Elements.Add((T)entry.Value);
                    }
                }));
            });
        }
    }
}
