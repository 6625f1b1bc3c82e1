using System;
using System.Xml.Linq;

namespace SYROFEN.Common
{
    /// <summary>
    /// Position of one scene node, named by Target, in a key frame.
    /// </summary>
    class AnimationNode
    {
        public string Target { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public void LoadNode(XElement ele)
        {
            // x, y and z are written by XAttribute from a double, so they are read back with the
            // same culture-invariant conversion.
            Target = ele.Attribute("target").Value;
            X = (double)ele.Attribute("x");
            Y = (double)ele.Attribute("y");
            Z = (double)ele.Attribute("z");
        }
    }
}
