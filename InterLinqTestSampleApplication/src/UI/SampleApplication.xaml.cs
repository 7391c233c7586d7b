/*
 * Hosts each given user control in its own tab and closes the window on its own after a set number
 * of seconds without mouse movement. A one-second DispatcherTimer counts seconds into
 * m_closeTimeout and mirrors the count on a progress bar whose Maximum is the timeout. Any mouse
 * move resets the count. Cleanup detaches the timer and mouse handlers and runs both when the
 * timeout fires and when the window closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace InterLinq.Test.UI
{
    /// <summary>
    /// Interaction logic for SampleApplication.xaml
    /// </summary>
    public partial class SampleApplication : Window
    {
        public class ContentEntry
        {
            private UserControl m_userControl;
            private String m_name;

            public UserControl UserControl
            {
                get { return m_userControl; }
                set { m_userControl = value; }
            }
            public string UserControlName
            {
                get { return m_name; }
                set { m_name = value; }
            }
        }

        DispatcherTimer m_timer;
        /// <summary>
        /// Seconds since the last mouse move, compared with the bar's Maximum.
        /// </summary>
        int m_closeTimeout = 0;

        public SampleApplication(int closeTimeoutSeconds, params ContentEntry[] controls)
        {
            InitializeComponent();

            m_tabControl.Items.Clear();
            foreach (var entry in controls)
            {
                m_tabControl.Items.Add(new TabItem { Header = entry.UserControlName, Content = entry.UserControl });
            }

            StartCloseTimeoutTimer(closeTimeoutSeconds);
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);

            Cleanup();
        }

        private void OnPreviewMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Restarting from the bar's Minimum keeps the count and the displayed bar in the same
            // range.
            m_closeTimeout = (int)m_closeTimeoutBar.Minimum;
        }

        private void OnTick(object sender, EventArgs e)
        {
            GC.Collect();
            GC.Collect(); 
            GC.Collect(); 
            GC.Collect(); 
            GC.Collect(); 
            GC.Collect(); 
            GC.Collect(); 
            GC.Collect(); 
            GC.Collect(); 
            GC.Collect();

            m_closeTimeout++;
            m_closeTimeoutBar.Value = m_closeTimeout;
            // With a 30-second timeout, the 30th tick in a row without mouse movement closes the
            // window.
            if (m_closeTimeout >= m_closeTimeoutBar.Maximum)
            {
                // Close raises OnClosing, which calls Cleanup again. Removing a handler that is no
                // longer attached and stopping a stopped timer have no effect, so the second call
                // does nothing.
                Cleanup();
                Close();
            }
        }

        private void Cleanup()
        {
            m_timer.Tick -= OnTick;
            m_timer.Stop();
            this.PreviewMouseMove -= OnPreviewMouseMove;
        }

        private void StartCloseTimeoutTimer(int closeTimeoutSeconds)
        {
            // Maximum counts in seconds because the timer ticks once per second.
            m_closeTimeoutBar.Maximum = closeTimeoutSeconds;
            m_timer = new DispatcherTimer();
            m_timer.Interval = new TimeSpan(0, 0, 1);
            m_timer.Tick += new EventHandler(OnTick);
            this.PreviewMouseMove += new System.Windows.Input.MouseEventHandler(OnPreviewMouseMove);
            m_timer.Start();
        }
    }
}
