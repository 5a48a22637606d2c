/*
 * Writes the phasor window's position and size as a "phasor" JSON member, or null for an empty
 * node.
 */
using System.Xml;

namespace DalsaNo
{
    class PhasorNode : InstrumentNode
    {
        public PhasorNode(XmlNode phasorNode) : base(phasorNode) { }

        public override string ImportData()
        {
            if (IsNodeEmpty()) return "\"phasor\":null";
            return "\"phasor\":{" + WindowLocation + "," + WindowSize + "}";
        }
    }
}
