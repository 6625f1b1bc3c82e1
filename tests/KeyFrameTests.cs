/*
 * Tests KeyFrame.LoadNode. One test parses a literal key frame and checks the time and both
 * animation nodes in document order; the other writes a key frame under a decimal-comma culture
 * and checks that the same values come back.
 */
using System.Globalization;
using System.Threading;
using System.Xml.Linq;
using SYROFEN.Common;
using Xunit;

namespace SYROFEN.Common.Tests
{
    public class KeyFrameTests
    {
        [Fact]
        public void LoadNodeReadsTimeAndEveryAnimationNode()
        {
            XElement ele = XElement.Parse(
                "<KeyFrame tsec=\"3\">" +
                "<AnimationNode target=\"Door\" x=\"1\" y=\"-2.5\" z=\"3.25\" />" +
                "<AnimationNode target=\"Lid\" x=\"0\" y=\"4\" z=\"-0.5\" />" +
                "</KeyFrame>");
            KeyFrame kf = new KeyFrame();
            kf.LoadNode(ele);

            Assert.Equal(3.0, kf.TSec);
            Assert.Equal(2, kf.Nodes.Count);
            AnimationNode door = (AnimationNode)kf.Nodes[0];
            AnimationNode lid = (AnimationNode)kf.Nodes[1];
            // Comparing tuples checks the target and all three coordinates in one assertion.
            Assert.Equal(("Door", 1.0, -2.5, 3.25), (door.Target, door.X, door.Y, door.Z));
            Assert.Equal(("Lid", 0.0, 4.0, -0.5), (lid.Target, lid.X, lid.Y, lid.Z));
        }

        [Fact]
        public void LoadNodeReadsWhatSaveWritesUnderADecimalCommaCulture()
        {
            CultureInfo saved = Thread.CurrentThread.CurrentCulture;
            // Under de-DE a culture-sensitive parse of "2.75" would not give 2.75, so this culture
            // catches any read that ignores the invariant format.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                // Written as PreviewWindow.SaveAnimations writes them.
                XElement node = new XElement("AnimationNode", new XAttribute("target", "Door"),
                    new XAttribute("x", 1.5), new XAttribute("y", -0.25), new XAttribute("z", 1234.5));
                XElement ele = new XElement("KeyFrame", new XAttribute("tsec", 2.75.ToString("0.00", CultureInfo.InvariantCulture)), node);

                KeyFrame kf = new KeyFrame();
                kf.LoadNode(ele);

                // Checks that the written text uses a dot, so the test really reads invariant text
                // under a comma culture; 1234.5 is likewise written without a group separator.
                Assert.Equal("2.75", ele.Attribute("tsec").Value);
                Assert.Equal(2.75, kf.TSec);
                AnimationNode door = (AnimationNode)kf.Nodes[0];
                Assert.Equal((1.5, -0.25, 1234.5), (door.X, door.Y, door.Z));
            }
            finally { Thread.CurrentThread.CurrentCulture = saved; }
        }
    }
}
