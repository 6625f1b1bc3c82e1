using System;
using System.Windows;

namespace SYROFEN.Editor
{
    /// <summary>
    /// Interaction logic for NewAnimationSetWindow.xaml
    /// </summary>
    public partial class NewAnimationSetWindow : Window
    {
        public NewAnimationSetWindow()
        {
            InitializeComponent();
        }

        private void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            // Closes the dialog, and ShowDialog then returns true.
            this.DialogResult = true;
        }
    }
}
