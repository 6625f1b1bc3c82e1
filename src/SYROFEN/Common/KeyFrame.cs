using System;
using System.Collections;
using System.Xml.Linq;

namespace SYROFEN.Common
{
    /// <summary>
    /// Nodes holds AnimationNode objects in an untyped ArrayList.
    /// </summary>
    class KeyFrame
    {
        public double TSec { get; set; }
        public ArrayList Nodes { get; set; }

        public KeyFrame()
        {
            Nodes = new ArrayList();
        }

        public void LoadNode(XElement ele)
        {
            // The tsec attribute is required. It is written with a decimal point on every machine,
            // and read back culture-invariant.
            TSec = (double)ele.Attribute("tsec");

            foreach (XElement animNode in ele.Elements("AnimationNode"))
            {
                AnimationNode an = new AnimationNode();
                an.LoadNode(animNode);
                Nodes.Add(an);
            }
        }
    }
}
