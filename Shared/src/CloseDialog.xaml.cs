/*
 * Window showing the caller's caption in its Caption control; Button_Click closes it.
 */
using System.Windows;

namespace Shared {
  public partial class CloseDialog : Window {
    public CloseDialog(string caption) {
      InitializeComponent();
      Caption.Content = caption;
    }
    private void Button_Click(object sender, RoutedEventArgs e) {
      Close();
    }
  }
}
