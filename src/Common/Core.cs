using System;
using System.Windows;
using System.Xml.Linq;
using SYROFEN.Editor.Visual;

namespace SYROFEN.Editor.Common
{
    /// <summary>
    /// The editor's one instance: it holds the scene and the preview window, and opens the editor
    /// windows as dialogs owned by the preview.
    /// </summary>
    class Core
    {
        static Core instance;

        public static Core Instance
        {
            get
            {
                if (instance == null)
                    instance = new Core();
                return instance;
            }
        }

        public SceneDef SceneData { get; set; }
        public string ScenePath { get; set; }
        public PreviewWindow PreviewWindowObject { get; private set; }

        Core()
        {
            PreviewWindowObject = new PreviewWindow();
        }

        public void LoadScene()
        {
            // The scene replaces the current one only once the whole file has been read.
            SceneDef scene = new SceneDef();
            scene.LoadNode(XElement.Load(ScenePath));
            SceneData = scene;
            PreviewWindowObject.ReloadScene();
        }

        public void ShowSceneNodesWindow()
        {
            ShowDialog(new SceneNodeWindow());
        }

        public void ShowAnimationWindow()
        {
            ShowDialog(new AnimationWindow());
        }

        public void ShowSceneSettingsWindow()
        {
            ShowDialog(new SceneSettingsWindow());
        }

        void ShowDialog(Window window)
        {
            window.Owner = PreviewWindowObject;
            window.ShowDialog();
        }

        public void Close()
        {
            Application.Current.Shutdown();
        }
    }
}
