/*
 * Stacks the given user controls in one window and closes the window after a set time without
 * mouse movement. A one-second DispatcherTimer counts up on a progress bar whose maximum is that
 * time in seconds. Any mouse movement over the window sets the count back to the bar's minimum.
 * When the count reaches the maximum, the window unhooks its handlers and closes. Cleanup also
 * runs from OnClosing.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace InterLinq.Test.UI
{
    /// <summary>
    /// Interaction logic for MultiContentWindow.xaml
    /// </summary>
    public partial class MultiContentWindow : Window
    {
        /// <summary>
        /// Seconds since the last mouse movement. It mirrors the bar's value after each tick.
        /// </summary>
        private int m_closeTimeout = 0;
        private DispatcherTimer m_timer;

        public MultiContentWindow(int closeTimeoutSeconds, params UserControl[] controls)
        {
            InitializeComponent();

            foreach (UserControl control in controls)
            {
                // Controls are added to m_root in the order they were passed.
                m_root.Children.Add(control);
            }

            m_closeTimeoutBar.Maximum = closeTimeoutSeconds;

            m_timer = new DispatcherTimer();
            m_timer.Interval = new TimeSpan(0, 0, 1);
            m_timer.Tick += new EventHandler(OnTick);
            PreviewMouseMove += new System.Windows.Input.MouseEventHandler(OnPreviewMouseMove);
            m_timer.Start();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);

            Cleanup();
        }

        private void OnPreviewMouseMove(object sender, MouseEventArgs e)
        {
            // The count restarts from the bar's minimum, not from a hard-coded zero.
            m_closeTimeout = (int)m_closeTimeoutBar.Minimum;
        }

        private void OnTick(object sender, EventArgs e)
        {
            m_closeTimeout++;
            m_closeTimeoutBar.Value = m_closeTimeout;

            // With closeTimeoutSeconds 30 and no mouse movement, the 30th tick sets the count to
            // 30 and closes the window. With 0, the first tick closes it.
            if (m_closeTimeout >= m_closeTimeoutBar.Maximum)
            {
                Cleanup();
                Close();
            }
        }

        /// <summary>
        /// On timeout this runs twice: once here and again through OnClosing. The second call finds
        /// no handlers to remove and a stopped timer, so it changes nothing.
        /// </summary>
        private void Cleanup()
        {
            // A new delegate instance still removes the handler, because delegates compare equal
            // by target and method.
            m_timer.Tick -= new EventHandler(OnTick);
            m_timer.Stop();
            PreviewMouseMove -= new System.Windows.Input.MouseEventHandler(OnPreviewMouseMove);
        }
    }
}
