/*
 * Writes the metering window's position and size as a "metering" JSON member, or null when its XML
 * node is empty.
 */
using System.Xml;

namespace DalsaNo
{
    class MeteringNode : InstrumentNode
    {
        public MeteringNode(XmlNode meteringNode) : base(meteringNode) { }

        public override string ImportData()
        {
            if (IsNodeEmpty()) return "\"metering\":null";
            return "\"metering\":{" + WindowLocation + "," + WindowSize + "}";
        }
    }
}
