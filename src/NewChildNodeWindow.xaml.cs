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
            // Closes the dialog, and ShowDialog then returns true. The dialog stays open until
            // every number box holds a number.
            if (!SceneNodeWindow.AreNumbers(TranslationXTextBox, TranslationYTextBox, TranslationZTextBox,
                ScaleXTextBox, ScaleYTextBox, ScaleZTextBox, RotationXTextBox, RotationYTextBox, RotationZTextBox))
                return;
            this.DialogResult = true;
        }

        private void BrowseButton_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Filter = "Xaml documents |*.xaml";
            bool? result = dlg.ShowDialog();

            if (result == true)
            {
                // The chosen file must lie under the application folder. The path is stored
                // relative to it with forward slashes, e.g. <app>\data\m.xaml becomes data/m.xaml.
                string path = SceneNodeWindow.ModelPathOf(dlg.FileName);
                if (path != null)
                    ModelFileTextBox.Text = path;
            }
        }
    }
}
