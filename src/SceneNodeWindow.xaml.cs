/*
 * Edits the scene tree that Core holds. The tree view shows the shared root, and selecting a node
 * binds it to the property panel. Apply, Add and Delete change the node tree and then ask the
 * preview window to rebuild the whole scene from the root. After each Add or Delete the tree view
 * is given a new one-item collection holding the root, so it shows the changed tree. The two
 * static helpers, for model paths and number checks, are also used by the new-child dialog.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Media.Media3D;
using System.Xml.Linq;
using SYROFEN.Editor.Common;

namespace SYROFEN.Editor
{
    /// <summary>
    /// Interaction logic for SceneNodeWindow.xaml
    /// </summary>
    public partial class SceneNodeWindow : Window
    {
        public SceneNodeWindow()
        {
            InitializeComponent();

            this.Loaded += new RoutedEventHandler(SceneNodeWindow_Loaded);
        }

        private void SceneNodeWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The tree view needs a collection as its items source, so the single root is wrapped
            // in a one-item collection and becomes the only top-level item.
            ObservableCollection<SceneNode> data = new ObservableCollection<SceneNode>();
            data.Add(Core.Instance.SceneData.Root);
            SceneNodeTreeView.ItemsSource = data;
        }

        private void SceneNodeTreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Clearing the data context first makes every binding re-read the node, even when the
            // newly selected object is the same as the old one.
            PropertiesCanvas.DataContext = null;
            PropertiesCanvas.DataContext = e.NewValue;
        }

        private void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            // The data context is null when nothing is selected, so Apply does nothing then.
            SceneNode node = PropertiesCanvas.DataContext as SceneNode;
            if (node == null)
                return;

            // Edits reach the node only here, because the text boxes bind OneWay. The numbers are
            // checked first, so a non-numeric entry leaves the node as it was.
            if (!AreNumbers(TranslationXTextBox, TranslationYTextBox, TranslationZTextBox,
                ScaleXTextBox, ScaleYTextBox, ScaleZTextBox, RotationXTextBox, RotationYTextBox, RotationZTextBox))
                return;
            // Name and model path are copied without checks. The model path is only checked
            // against the application folder when the preview loads it.
            node.Name = NameTextBox.Text;
            node.ModelPath = ModelFileTextBox.Text;
            Vector3D translation3d = new Vector3D();
            translation3d.X = double.Parse(TranslationXTextBox.Text);
            translation3d.Y = double.Parse(TranslationYTextBox.Text);
            translation3d.Z = double.Parse(TranslationZTextBox.Text);
            node.Translation = translation3d;
            Vector3D scale3d = new Vector3D();
            scale3d.X = double.Parse(ScaleXTextBox.Text);
            scale3d.Y = double.Parse(ScaleYTextBox.Text);
            scale3d.Z = double.Parse(ScaleZTextBox.Text);
            node.Scale = scale3d;
            Vector3D rot3d = new Vector3D();
            rot3d.X = double.Parse(RotationXTextBox.Text);
            rot3d.Y = double.Parse(RotationYTextBox.Text);
            rot3d.Z = double.Parse(RotationZTextBox.Text);
            node.Rotation = rot3d;

            // The preview rebuilds all visuals from the root, so the new transform shows at once.
            Core.Instance.PreviewWindowObject.ReloadScene();
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            SceneNode node = PropertiesCanvas.DataContext as SceneNode;
            if (node == null)
                return;

            // The root has no parent whose Children list it could be removed from.
            if (node == Core.Instance.SceneData.Root)
            {
                MessageBox.Show("Could not delete root scene node.");
                return;
            }

            // Removing the node from its parent's list drops its whole subtree along with it.
            node.ParentNode.Children.Remove(node);

            // The panel is cleared because it would otherwise keep showing the removed node. The
            // tree view is reset to null and then bound to a new collection so that it redraws the
            // changed tree.
            PropertiesCanvas.DataContext = null;
            SceneNodeTreeView.ItemsSource = null;
            ObservableCollection<SceneNode> data = new ObservableCollection<SceneNode>();
            data.Add(Core.Instance.SceneData.Root);
            SceneNodeTreeView.ItemsSource = data;

            Core.Instance.PreviewWindowObject.ReloadScene();
        }

        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            // A new node needs a selected parent.
            if (PropertiesCanvas.DataContext == null)
                return;

            NewChildNodeWindow window = new NewChildNodeWindow();
            // The parent is taken before the modal dialog opens, while the selection is still the
            // one the user picked.
            SceneNode parentNode = PropertiesCanvas.DataContext as SceneNode;

            bool? result = window.ShowDialog();

            // Nothing is added unless the dialog was closed with Apply, which accepts only numbers.
            // They are parsed with the current culture.
            if (result.HasValue  && result.Value)
            {
                SceneNode newNode = new SceneNode();
                // ParentNode is set so that Delete can later find the list to remove this node
                // from.
                newNode.ParentNode = parentNode;
                newNode.Name = window.NameTextBox.Text;
                newNode.ModelPath = window.ModelFileTextBox.Text;
                Vector3D translation3d = new Vector3D();
                translation3d.X = double.Parse(window.TranslationXTextBox.Text);
                translation3d.Y = double.Parse(window.TranslationYTextBox.Text);
                translation3d.Z = double.Parse(window.TranslationZTextBox.Text);
                newNode.Translation = translation3d;
                Vector3D scale3d = new Vector3D();
                scale3d.X = double.Parse(window.ScaleXTextBox.Text);
                scale3d.Y = double.Parse(window.ScaleYTextBox.Text);
                scale3d.Z = double.Parse(window.ScaleZTextBox.Text);
                newNode.Scale = scale3d;
                Vector3D rot3d = new Vector3D();
                rot3d.X = double.Parse(window.RotationXTextBox.Text);
                rot3d.Y = double.Parse(window.RotationYTextBox.Text);
                rot3d.Z = double.Parse(window.RotationZTextBox.Text);
                newNode.Rotation = rot3d;

                // The node is added only after all its fields are filled, so the tree never holds
                // a half-built child.
                parentNode.Children.Add(newNode);

                PropertiesCanvas.DataContext = null;
                SceneNodeTreeView.ItemsSource = null;
                ObservableCollection<SceneNode> data = new ObservableCollection<SceneNode>();
                data.Add(Core.Instance.SceneData.Root);
                SceneNodeTreeView.ItemsSource = data;
                Core.Instance.PreviewWindowObject.ReloadScene();
            }
        }

        private void BrowseButton_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Filter = "Xaml documents |*.xaml";
            bool? result = dlg.ShowDialog();

            if (result == true)
            {
                // The file must lie under the application folder. The path is kept relative to it,
                // with forward slashes.
                string path = ModelPathOf(dlg.FileName);
                if (path != null)
                    ModelFileTextBox.Text = path;
            }
        }

        /// <summary>
        /// The model file's path relative to the program's folder, with forward slashes, or null
        /// after an error for a file outside that folder.
        /// </summary>
        internal static string ModelPathOf(string fileName)
        {
            // The folder is given exactly one trailing backslash, so the prefix test cannot match
            // a sibling folder. For example, <app>\ is not a prefix of <app>Data\m.xaml.
            string baseFull = System.IO.Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName).TrimEnd('\\') + "\\";
            // Case is ignored because Windows file paths are not case-sensitive.
            if (!fileName.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase))
            {
                MessageBox.Show("The model file must be under the program's folder.", "Error", MessageBoxButton.OK, MessageBoxImage.Stop);
                return null;
            }

            // The folder prefix is cut off and the backslashes are turned into forward slashes.
            // For example, <app>\data\Model\m.xaml becomes data/Model/m.xaml.
            return fileName.Substring(baseFull.Length).Replace('\\', '/');
        }

        /// <summary>
        /// Shows an error and returns false unless every box holds a number.
        /// </summary>
        internal static bool AreNumbers(params TextBox[] boxes)
        {
            double value;
            foreach (TextBox box in boxes)
            {
                // Parsing uses the current culture, the same culture the callers' double.Parse
                // uses. Checking stops at the first bad box, so only one message is shown.
                if (!double.TryParse(box.Text, out value))
                {
                    MessageBox.Show("Invalid number", "Error", MessageBoxButton.OK, MessageBoxImage.Stop);
                    return false;
                }
            }

            return true;
        }
    }
}
