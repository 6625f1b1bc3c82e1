using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace SYROFEN.Editor
{
    /// <summary>
    /// Interaction logic for NewChildNodeWindow.xaml
    /// </summary>
    public partial class NewChildNodeWindow : Window
    {
        public NewChildNodeWindow()
        {
            InitializeComponent();
        }

        private void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            // Closes the dialog, and ShowDialog then returns true.
            this.DialogResult = true;
        }

        private void BrowseButton_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Filter = "Xaml documents |*.xaml";
            bool? result = dlg.ShowDialog();

            if (result == true)
            {
                // Assumes the chosen file lies under the application folder. The path is stored
                // relative to it with forward slashes, e.g. <app>\data\m.xaml becomes data/m.xaml.
                string path = dlg.FileName.Substring(System.IO.Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName).Length + 1);
                ModelFileTextBox.Text = path.Replace('\\', '/');
            }
        }
    }
}
