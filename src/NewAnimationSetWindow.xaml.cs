using System;
using System.Windows;
using SYROFEN.Editor.Common;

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
            // Closes the dialog, and ShowDialog then returns true. A name that a set already has
            // keeps the dialog open, since the sets are keyed by name.
            if (Core.Instance.SceneData.Animations.ContainsKey(NameTextBox.Text))
            {
                MessageBox.Show("An animation set with this name already exists.", "Error", MessageBoxButton.OK, MessageBoxImage.Stop);
                return;
            }
            this.DialogResult = true;
        }
    }
}
