/*
 * Converts an XML document into one JSON object string made of a units code and four sections,
 * after checking that a version element exists. ImportDAI selects the Metering, Scope, Phasor and
 * DataTable children of the document root and hands each to an InstrumentNode subclass. Each
 * subclass's ImportData returns a JSON fragment, and these fragments are joined with commas.
 * InstrumentNode gives subclasses text lookup that tolerates missing elements, plus builders for
 * window position and size fragments.
 */
using DalsaNo.Resources.Translations;
using System;
using System.Xml;

namespace DalsaNo
{
    public class ImportDAI
    {
        private XmlDocument daiFile;

        public ImportDAI(XmlDocument daiFile)
        {
            this.daiFile = daiFile;
        }

        public string ImportData()
        {
            string jsonMessage = "{";

            // Only the presence of DaiVersion is checked; without it the import throws with a
            // localized message.
            if (FileVersion == null)
                throw new Exception(GaltaRelEmsWebServerRes.DAIFileCorrupted);
            // Units is wrapped in quotes, so the value is a JSON string such as "3".
            jsonMessage += "\"units\"" + ":" + "\"" + Units + "\"" + ",";

            jsonMessage += MeteringNode.ImportData() + ",";

            jsonMessage += ScopeNode.ImportData() + ",";

            jsonMessage += PhasorNode.ImportData() + ",";

            jsonMessage += DataTableNode.ImportData();

            jsonMessage += "}";

            return jsonMessage;
        }

        private XmlNode SelectSingleNode(string nodeName)
        {
            return daiFile.DocumentElement.SelectSingleNode(nodeName);
        }

        private string FileVersion
        {
            get
            {
                XmlNode fileVersionNode = SelectSingleNode("DaiVersion");
                if(fileVersionNode != null)
                    return fileVersionNode.InnerText;
                return null;
            }
        }

        private string Units
        {
            get
            {
                XmlNode unitsNode = SelectSingleNode("Units");
                // Maps the file's index to another code: 0 gives 2, 1 gives 3, 2 gives 1, 3 gives
                // 0. A missing node or an index outside 0 to 3 gives 2, and non-numeric text makes
                // Int32.Parse throw.
                string[] units = new string[] { "2", "3", "1", "0" };
                if(unitsNode != null)
                {
                    int unitIndex = Int32.Parse(unitsNode.InnerText);
                    if (unitIndex >= 0 && unitIndex < units.Length)
                        return units[unitIndex];
                    return "2";
                }
                return "2";
            }
        }

        /// <summary>
        /// Each section property builds a new wrapper on every access; a missing element passes
        /// null, which the wrapper reports through IsNodeEmpty.
        /// </summary>
        private MeteringNode MeteringNode
        {
            get{
                XmlNode meteringNode = SelectSingleNode("Metering");
                return new MeteringNode(meteringNode);
            }
        }

        private ScopeNode ScopeNode
        {
            get
            {
                XmlNode scopeNode = SelectSingleNode("Scope");
                return new ScopeNode(scopeNode);
            }
        }

        private PhasorNode PhasorNode
        {
            get
            {
                XmlNode phasorNode = SelectSingleNode("Phasor");
                return new PhasorNode(phasorNode);
            }
        }

        private DataTableNode DataTableNode
        {
            get
            {
                XmlNode dataTable = SelectSingleNode("DataTable");
                return new DataTableNode(dataTable);
            }
        }
    }

    abstract class InstrumentNode
    {
        private XmlNode instrumentNode;

        public InstrumentNode(XmlNode node)
        {
            this.instrumentNode = node;
        }

        /// <summary>
        /// Returns empty text when either the section or the child element is missing.
        /// </summary>
        protected string GetTextInNode(string node)
        {
            if (instrumentNode != null)
            {
                XmlNode childrenNode = instrumentNode.SelectSingleNode(node);
                if (childrenNode != null)
                    return childrenNode.InnerText;
            }
            return "";
        }

        /// <summary>
        /// Unlike GetTextInNode, this dereferences the section directly, so it requires IsNodeEmpty
        /// to be false.
        /// </summary>
        protected XmlNode SelectSingleNode(string node)
        {
            return instrumentNode.SelectSingleNode(node);
        }

        protected bool IsNodeEmpty()
        {
            return instrumentNode == null;
        }

        protected string WindowLocation
        {
            get
            {
                XmlNode windowLocationNode = SelectSingleNode("WindowLocation");
                // The X and Y texts are inserted unquoted and both children must exist; X of 10
                // and Y of 20 give "windowPos":{"x":10,"y":20}.
                if (windowLocationNode != null)
                    return "\"windowPos\":"+ "{" +"\"x\":" + windowLocationNode.SelectSingleNode("X").InnerText + "," + "\"y\":" + windowLocationNode.SelectSingleNode("Y").InnerText + "}";
                return "";
            }
        }

        protected string WindowSize
        {
            get
            {
                // Returns empty text when the element is absent, so callers joining fragments must
                // handle the missing member and its comma.
                XmlNode windowSizeNode = SelectSingleNode("WindowSize");
                if (windowSizeNode != null)
                    return "\"windowSize\":" + "{" + "\"width\":" + windowSizeNode.SelectSingleNode("Width").InnerText + "," + "\"height\":" + windowSizeNode.SelectSingleNode("Height").InnerText + "}";
                return "";
            }
        }

        public abstract string ImportData();
    }
}
