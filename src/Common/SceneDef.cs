/*
 * Reads a scene file's root element into a new scene. The three string settings come from
 * attributes, SceneNode.LoadNode builds the node tree from the Root element, and each Set under
 * Animations becomes a list of key frames stored under the set's name.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Linq;
using SYROFEN.Common;

namespace SYROFEN.Editor.Common
{
    /// <summary>
    /// The scene being edited: its settings, node tree and animation sets by name.
    /// </summary>
    class SceneDef
    {
        public string Title { get; set; }
        public string BoardPath { get; set; }
        public string ActionsPath { get; set; }
        public SceneNode Root { get; set; }
        public Dictionary<string, ObservableCollection<KeyFrame>> Animations { get; set; }

        /// <summary>
        /// Settings start as empty strings rather than null, and Animations starts empty; Root
        /// stays null until LoadNode runs.
        /// </summary>
        public SceneDef()
        {
            Title = "";
            BoardPath = "";
            ActionsPath = "";
            Animations = new Dictionary<string, ObservableCollection<KeyFrame>>();
        }

        /// <summary>
        /// A missing attribute or element makes this throw NullReferenceException, and a set name
        /// that appears twice in the file makes Add throw ArgumentException.
        /// </summary>
        public void LoadNode(XElement ele)
        {
            Title = ele.Attribute("title").Value;
            BoardPath = ele.Attribute("boardPath").Value;
            ActionsPath = ele.Attribute("actionsPath").Value;

            Root = new SceneNode();
            Root.LoadNode(ele.Element("Root"));

            // Key frames keep their file order. The Actions element is not read back.
            foreach (XElement setElement in ele.Element("Animations").Elements("Set"))
            {
                ObservableCollection<KeyFrame> kfs = new ObservableCollection<KeyFrame>();
                foreach (XElement frameElement in setElement.Elements("KeyFrame"))
                {
                    KeyFrame kf = new KeyFrame();
                    kf.LoadNode(frameElement);
                    kfs.Add(kf);
                }
                Animations.Add(setElement.Attribute("name").Value, kfs);
            }
        }
    }
}
