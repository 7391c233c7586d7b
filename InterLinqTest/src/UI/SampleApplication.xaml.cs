/*
 * Shows the given user controls as tabs in a window that closes itself after a set number of
 * seconds without mouse movement. A one-second timer advances a progress bar, any mouse movement
 * resets it to the bar's minimum, and when the count reaches the maximum the handlers are unhooked
 * and the window closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Velrato.Services.Interfaces;
using Velrato.Core.Interfaces;
using Velrato.Diagnostics.Interfaces;
using Velrato.Core;

namespace InterLinq.Test.UI
{
  /// <summary>
  /// Interaction logic for SampleApplication.xaml
  /// </summary>
  public partial class SampleApplication : Window
  {
    /// <summary>
    /// Pairs a control with the header text of its tab.
    /// </summary>
    public class ContentEntry
    {
      public UserControl UserControl { get; set; }
      public String UserControlName { get; set; }
    }

    /// <summary>
    /// Seconds counted since the last mouse movement, mirrored into the progress bar.
    /// </summary>
    private int m_closeTimeout;
    private DispatcherTimer m_timer;

    public SampleApplication(int closeTimeoutSeconds, params ContentEntry[] controls)
    {
      InitializeComponent();

      // Removes any designer-defined tabs so that only the passed controls appear.
      m_tabControl.Items.Clear();
      foreach (ContentEntry ctrl in controls)
      {
        m_tabControl.Items.Add(new TabItem() { Header = ctrl.UserControlName, Content = ctrl.UserControl });
      }

      StartCloseTimeoutTimer(closeTimeoutSeconds);
    }

    protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
    {
      base.OnClosing(e);
      Cleanup();
    }

    void OnPreviewMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
    {
      // Resets to the bar's minimum rather than to zero, so the count and the bar stay aligned.
      m_closeTimeout = (int)m_closeTimeoutBar.Minimum;
    }

    void OnTick(object sender, EventArgs e)
    {
      System.GC.Collect();
      System.GC.Collect();
      System.GC.Collect();
      System.GC.Collect();
      System.GC.Collect();
      System.GC.Collect();
      System.GC.Collect();
      System.GC.Collect();
      System.GC.Collect();
      System.GC.Collect();
      m_closeTimeout++;
      m_closeTimeoutBar.Value = m_closeTimeout;

      // With closeTimeoutSeconds of 30, the window closes on the 30th tick after the last mouse
      // movement.
      if (m_closeTimeout >= m_closeTimeoutBar.Maximum)
      {
        Cleanup();
        Close();
      }
    }

    /// <summary>
    /// Unhooks the timer and mouse handlers; it is called both when the window is closing and
    /// before the timeout closes it.
    /// </summary>
    private void Cleanup()
    {
      m_timer.Tick -= OnTick;
      m_timer.Stop();
      this.PreviewMouseMove -= OnPreviewMouseMove;
    }

    private void StartCloseTimeoutTimer(int closeTimeoutSeconds)
    {
      m_closeTimeoutBar.Maximum = closeTimeoutSeconds;
      m_timer = new DispatcherTimer();
      m_timer.Interval = new TimeSpan(0, 0, 1);
      m_timer.Tick += OnTick;
      this.PreviewMouseMove += OnPreviewMouseMove;
      m_timer.Start();
    }

  }
}
