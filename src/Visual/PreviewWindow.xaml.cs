/*
 * Shows the scene in a 3D viewport and runs the editor's file menu. Opening a file goes through
 * Core, and New replaces Core's scene data with a bare root. The Editor menu and Save stay
 * disabled until one of these has succeeded. ReloadScene removes every visual after the three axis
 * lines, then walks the SceneNode tree and gives each node a visual carrying its transform, nested
 * under its parent's visual. Save walks the same tree and Core's animation sets into an XDocument,
 * which is written to a file the user picks.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using SYROFEN.Editor.Common;
using System.Xml.Linq;
using SYROFEN.Common;

namespace SYROFEN.Editor.Visual
{
    /// <summary>
    /// Interaction logic for PreviewWindow.xaml
    /// </summary>
    public partial class PreviewWindow : Window
    {
        public PreviewWindow()
        {
            InitializeComponent();

            this.Loaded += new RoutedEventHandler(PreviewWindow_Loaded);
        }

        protected void PreviewWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Editing and saving need a scene, so both stay off until Open or New has set one up.
            this.EditorMenu.IsEnabled = false;
            this.FileMenu_Save.IsEnabled = false;
            // The axis lines are stretched to 10000 units along each positive axis.
            SetOriginLineLength(10000.0);
        }

        private void FileMenu_Exit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void EditorMenu_SceneNodes_Click(object sender, RoutedEventArgs e)
        {
            Core.Instance.ShowSceneNodesWindow();
        }

        private void EditorMenu_Animation_Click(object sender, RoutedEventArgs e)
        {
            Core.Instance.ShowAnimationWindow();
        }

        private void FileMenu_Open_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Filter = "XML documents |*.xml";
            bool? result = dlg.ShowDialog();

            if (result == true)
            {
                // ScenePath is set before the load, which runs through Core.
                Core.Instance.ScenePath = dlg.FileName;

                try
                {
                    Core.Instance.LoadScene();
                }
                catch (Exception ex)
                {
                    // A file that is not a scene leaves the current scene as it was.
                    MessageBox.Show("Could not open the scene: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Stop);
                    return;
                }

                // The menus are enabled only after a successful load, because the catch returns
                // before reaching them.
                this.EditorMenu.IsEnabled = true;
                this.FileMenu_Save.IsEnabled = true;
            }
        }
        
        public void PrepareSceneNode(SceneNode node, ModelVisual3D parent)
        {
            // The model path is resolved against the executable's folder and normalised, so
            // forward slashes and ".." segments are resolved before the prefix test. For example,
            // data/m.xaml resolves to <app>\data\m.xaml, but ../m.xaml resolves outside <app>\ and
            // throws. An empty model path resolves to the folder itself, which passes.
            string baseDir = System.IO.Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);
            string baseFull = System.IO.Path.GetFullPath(baseDir).TrimEnd('\\') + "\\";
            string modelFile = System.IO.Path.GetFullPath(baseDir + "\\" + node.ModelPath);
            if (!modelFile.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase))
                throw new UnauthorizedAccessException("Model path is outside the application folder: " + node.ModelPath);
            // A node without a model path, such as the root that File > New makes, gets an empty
            // visual, which still carries its transform and children. The XAML root must be a
            // ModelVisual3D, otherwise the cast throws; the file is closed either way.
            if (String.IsNullOrEmpty(node.ModelPath))
                node.Model3D = new ModelVisual3D();
            else
                using (var xamlStream = new FileStream(modelFile, FileMode.Open, FileAccess.Read))
                    node.Model3D = (ModelVisual3D)System.Windows.Markup.XamlReader.Load(xamlStream);

            // A Transform3DGroup applies its children in order: rotation about X, then Y, then Z,
            // in degrees as AxisAngleRotation3D takes them, then scale, then translation.
            // Reordering these would move scaled or rotated models to different places.
            Transform3DGroup group = new Transform3DGroup();
            group.Children.Add(new RotateTransform3D(new AxisAngleRotation3D(new Vector3D(1.0, 0.0, 0.0), node.Rotation.X)));
            group.Children.Add(new RotateTransform3D(new AxisAngleRotation3D(new Vector3D(0.0, 1.0, 0.0), node.Rotation.Y)));
            group.Children.Add(new RotateTransform3D(new AxisAngleRotation3D(new Vector3D(0.0, 0.0, 1.0), node.Rotation.Z)));
            group.Children.Add(new ScaleTransform3D(node.Scale));
            group.Children.Add(new TranslateTransform3D(node.Translation));

            node.Model3D.Transform = group;

            // The visual is attached before its children are built, so each child's transform is
            // applied inside its parent's, and a child moves with its parent.
            parent.Children.Add(node.Model3D);

            foreach (SceneNode child in node.Children)
            {
                PrepareSceneNode(child, node.Model3D);
            }
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The viewport is sized to follow the window.
            this.MainViewPort.Width = e.NewSize.Width;
            this.MainViewPort.Height = e.NewSize.Height;
        }

        public void ReloadScene()
        {
            // Trimming from the end removes all earlier scene visuals, so they are not duplicated
            // when the tree is added again.
            while (ModelContainer.Children.Count > 3)
                ModelContainer.Children.RemoveAt(ModelContainer.Children.Count - 1); //First three forms axis

            // A model that cannot be loaded is reported, and the scene data stays as it is.
            try
            {
                // Nodes added before a failing model stay in the viewport. The nodes after it are
                // not shown.
                PrepareSceneNode(Core.Instance.SceneData.Root, ModelContainer);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Could not load a model: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Stop);
            }
        }

        public void SetOriginLineLength(double length)
        {
            // Index 1 is each axis line's second point. For example, a length of 10000 puts the X
            // line's second point at (10000, 0, 0).
            this.OriginX.Points[1] = new Point3D(length, 0.0, 0.0);
            this.OriginY.Points[1] = new Point3D(0.0,length, 0.0);
            this.OriginZ.Points[1] = new Point3D(0.0,0.0,length);
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing this window asks Core to close, so it acts as the main window.
            Core.Instance.Close();
        }

        private void FileMenu_Save_Click(object sender, RoutedEventArgs e)
        {
            // The whole document is built before the dialog opens. If the user cancels, the
            // document is discarded and nothing is written.
            XDocument doc = new XDocument();
            SceneDef scene = Core.Instance.SceneData;

            XElement sceneElement = new XElement("Scene");
            sceneElement.Add(new XAttribute("title", scene.Title));
            sceneElement.Add(new XAttribute("boardPath", scene.BoardPath));
            sceneElement.Add(new XAttribute("actionsPath", scene.ActionsPath));

            XElement rootElement = new XElement("Root");
            SaveSceneNode(scene.Root, rootElement);
            sceneElement.Add(rootElement);

            XElement animationsElement = new XElement("Animations");
            SaveAnimations(animationsElement);
            sceneElement.Add(animationsElement);

            XElement actionsElement = new XElement("Actions");
            SaveActions(actionsElement);
            sceneElement.Add(actionsElement);

            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.Filter = "XML documents |*.xml";
            bool? result = dlg.ShowDialog();

            if (result == true)
            {
                doc.Add(sceneElement);
                doc.Save(dlg.FileName);
                MessageBox.Show("File saved.");
            }
        }

        private void SaveActions(XElement actionsElement)
        {
            XElement act = new XElement("Act");
            act.Add(new XAttribute("model", "data/Model/Locker.xaml"));
            act.Add(new XAttribute("arCode", "0"));
            act.Add(new XAttribute("actionCode", "1"));
            act.Add(new XAttribute("name", "Locker_1"));
            actionsElement.Add(act);
        }
        private void SaveAnimations(XElement animationsElement)
        {
            // Each animation set becomes a Set element named by its key, holding its key frames in
            // list order.
            foreach (var animationSet in Core.Instance.SceneData.Animations)
            {
                XElement anim = new XElement("Set");
                anim.Add(new XAttribute("name", animationSet.Key));

                foreach (KeyFrame frame in animationSet.Value)
                {
                    XElement frameElement = new XElement("KeyFrame");
                    // Key frame time is written with two decimals, e.g. 1.5 becomes 1.50, with a
                    // decimal point on every machine.
                    frameElement.Add(new XAttribute("tsec", frame.TSec.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture)));

                    foreach (AnimationNode node in frame.Nodes)
                    {
                        XElement nodeElement = new XElement("AnimationNode");
                        // Each animation node is written with its target and x, y, z values as
                        // attributes.
                        nodeElement.Add(new XAttribute("target", node.Target));
                        nodeElement.Add(new XAttribute("x", node.X));
                        nodeElement.Add(new XAttribute("y", node.Y));
                        nodeElement.Add(new XAttribute("z", node.Z));
                        frameElement.Add(nodeElement);
                    }

                    anim.Add(frameElement);
                }

                animationsElement.Add(anim);
            }
        }
            
        private void SaveSceneNode(SceneNode sceneNode, XElement nodeElement)
        {
            // The root element passed in receives the same attributes as every Child element, so
            // one method serves every level of the tree.
            nodeElement.Add(new XAttribute("model", sceneNode.ModelPath));
            nodeElement.Add(new XAttribute("name", sceneNode.Name));

            XElement scaleElement = new XElement("Scale");
            // XAttribute writes the numbers culture-invariant, as it does the key frames' positions,
            // so a file reads the same on every machine.
            scaleElement.Add(new XAttribute("x", sceneNode.Scale.X));
            scaleElement.Add(new XAttribute("y", sceneNode.Scale.Y));
            scaleElement.Add(new XAttribute("z", sceneNode.Scale.Z));
            nodeElement.Add(scaleElement);

            XElement translateElement = new XElement("Translate");
            translateElement.Add(new XAttribute("x", sceneNode.Translation.X));
            translateElement.Add(new XAttribute("y", sceneNode.Translation.Y));
            translateElement.Add(new XAttribute("z", sceneNode.Translation.Z));
            nodeElement.Add(translateElement);

            XElement rotateElement = new XElement("Rotate");
            rotateElement.Add(new XAttribute("x", sceneNode.Rotation.X));
            rotateElement.Add(new XAttribute("y", sceneNode.Rotation.Y));
            rotateElement.Add(new XAttribute("z", sceneNode.Rotation.Z));
            nodeElement.Add(rotateElement);

            // A Children element is always written, even when it is empty. Each child nests its
            // own subtree through the recursive call.
            XElement childrenElement = new XElement("Children");

            foreach (SceneNode child in sceneNode.Children)
            {
                XElement childElement = new XElement("Child");
                
                SaveSceneNode(child, childElement);
                childrenElement.Add(childElement);
            }

            nodeElement.Add(childrenElement);
        }

        private void FileMenu_New_Click(object sender, RoutedEventArgs e)
        {
            // New needs no file, so editing and saving are enabled at once.
            this.EditorMenu.IsEnabled = true;
            this.FileMenu_Save.IsEnabled = true;

            // Only the old scene's visuals are removed. The axis lines stay, and nothing is drawn
            // until a reload.
            while (ModelContainer.Children.Count > 3)
                ModelContainer.Children.RemoveAt(ModelContainer.Children.Count - 1); //First three forms axis

            // The new scene has a root named Root with no model path. The preview gives such a
            // root an empty visual.
            Core.Instance.SceneData = new SceneDef();
            Core.Instance.SceneData.Root = new SceneNode();
            Core.Instance.SceneData.Root.Name = "Root";
        }

        private void EditorMenu_SceneSettings_Click(object sender, RoutedEventArgs e)
        {
            // Scene settings are opened through Core, as the scene-node and animation windows are.
            Core.Instance.ShowSceneSettingsWindow();
        }
    }
}
