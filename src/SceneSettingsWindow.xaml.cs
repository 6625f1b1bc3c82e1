using System;
using System.Windows;
using SYROFEN.Editor.Common;

namespace SYROFEN.Editor
{
    /// <summary>
    /// Interaction logic for SceneSettingsWindow.xaml
    /// </summary>
    public partial class SceneSettingsWindow : Window
    {
        public SceneSettingsWindow()
        {
            InitializeComponent();

            LayoutRoot.DataContext = Core.Instance.SceneData;
        }

        private void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            // Edits reach the scene only here, because the text boxes bind OneWay.
            SceneDef scene = Core.Instance.SceneData;
            scene.Title = TitleTextBox.Text;
            scene.BoardPath = BoardPathTextBox.Text;
            scene.ActionsPath = ActionsPathTextBox.Text;
        }
    }
}
