/*
 * Asks for a connection string for a named test and, on save, writes it to the given registry
 * value.
 */
using System.Windows;
using System.Windows.Controls;
using Velrato.Diagnostics.Interfaces;
using Microsoft.Win32;

namespace InterLinq.Test.UI
{
    /// <summary>
    /// Interaction logic for SelectConnectionStringWindow.xaml
    /// </summary>
    public partial class SelectConnectionStringWindow : Window
    {
        string m_registryKey;
        string m_valueName;

        public SelectConnectionStringWindow(string testName, string registryKey, string valueName)
        {
            InitializeComponent();

            m_testName.Content = testName;
            m_registryKey = registryKey;
            m_valueName = valueName;
        }

        private void OnSave(object sender, RoutedEventArgs e)
        {
            // Registry.SetValue takes a full key path starting with a root such as
            // HKEY_CURRENT_USER and creates the key if it is missing. If the write throws, Close
            // is skipped and the window stays open.
            Registry.SetValue(m_registryKey, m_valueName, m_cnn.Text);
            Close();
        }
    }
}
