/*
 * Writes the scope window's position and size as a "scope" JSON member, or null for an empty node.
 */
using System.Xml;

namespace DalsaNo
{
    class ScopeNode : InstrumentNode
    {
        public ScopeNode(XmlNode scopeNode) : base(scopeNode) { }

        public override string ImportData()
        {
            if (IsNodeEmpty()) return "\"scope\":null";
            return "\"scope\":{" + WindowLocation + "," + WindowSize + "}";
        }
    }
}
