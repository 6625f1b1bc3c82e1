/*
 * Builds a scene node and, recursively, its whole subtree from one element. Name and model path
 * come from attributes, and scale, translation and rotation come from the x, y and z attributes of
 * the Scale, Translate and Rotate elements. Each Child under Children becomes a node linked back
 * to its parent.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Media.Media3D;
using System.Xml.Linq;

namespace SYROFEN.Editor.Common
{
    /// <summary>
    /// One node of the scene tree. Model3D is the visual that PreviewWindow.PrepareSceneNode builds.
    /// </summary>
    public class SceneNode
    {
        public string Name { get; set; }
        public string ModelPath { get; set; }
        public Vector3D Translation { get; set; }
        public Vector3D Scale { get; set; }
        public Vector3D Rotation { get; set; }
        public ObservableCollection<SceneNode> Children { get; set; }
        public SceneNode ParentNode { get; set; }
        public ModelVisual3D Model3D { get; set; }

        /// <summary>
        /// Scale defaults to 1 on each axis, while Translation and Rotation start as zero vectors.
        /// </summary>
        public SceneNode()
        {
            Name = "";
            ModelPath = "";
            Scale = new Vector3D(1.0, 1.0, 1.0);
            Children = new ObservableCollection<SceneNode>();
        }

        public void LoadNode(XElement ele)
        {
            ModelPath = ele.Attribute("model").Value;
            Name = ele.Attribute("name").Value;
            // The vectors are written culture-invariant by XAttribute, and read back the same way.
            Scale = LoadVector(ele.Element("Scale"));
            Translation = LoadVector(ele.Element("Translate"));
            Rotation = LoadVector(ele.Element("Rotate"));

            foreach (XElement childElement in ele.Element("Children").Elements("Child"))
            {
                // A child joins Children only after its own subtree has loaded, so a failure
                // deeper in the tree throws before that partial child is attached.
                SceneNode child = new SceneNode();
                child.ParentNode = this;
                child.LoadNode(childElement);
                Children.Add(child);
            }
        }

        /// <summary>
        /// A missing x, y or z attribute makes the cast throw ArgumentNullException, and a missing
        /// element gives NullReferenceException.
        /// </summary>
        static Vector3D LoadVector(XElement ele)
        {
            return new Vector3D((double)ele.Attribute("x"), (double)ele.Attribute("y"), (double)ele.Attribute("z"));
        }
    }
}
