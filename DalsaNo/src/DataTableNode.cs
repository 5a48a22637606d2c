/*
 * Builds the JSON fragment for the data table window from its XML node. Each instrument name is
 * paired with a parallel list of checkboxes, and every true checkbox becomes one target. The
 * targets are then joined with the inherited window location and size.
 */
using System.Collections.Generic;
using System.Xml;

namespace DalsaNo
{
    class DataTableNode:InstrumentNode
    {
        public DataTableNode(XmlNode dataTableNode) : base(dataTableNode) { }

        private string GetColTargets()
        {
            Dictionary<string, string> dataTableNameConverter = new Dictionary<string, string>()
        {
            {"LVMeteringEms", "metering" },
            {"LVPhasor", "phasor" },
            {"LVHarmonic", "harmonic" },
            {"LVScopeEms", "oscilloscope" }
        };
            string targets = "";
            // The instrument and enabled arrays are matched by the same index i, so they must be
            // in the same order; a name missing from the converter throws a KeyNotFoundException.
            XmlNodeList instrumentArray = SelectSingleNode("instrument").SelectNodes("ArrayOfString");
            XmlNodeList enabledArrayOflists = SelectSingleNode("enabled").SelectNodes("ArrayOfBoolean");
            for (int i = 0; i < instrumentArray.Count; i++)
            {
                string dataTableName = instrumentArray[i].SelectSingleNode("string").InnerText; // Gets inner xml
                string inst = dataTableNameConverter[dataTableName]; //Gets short-form instrument name
                XmlNodeList enabledList = enabledArrayOflists[i].SelectNodes("boolean"); // Gets the list of checkboxes for that instrument
                // tableIndex is the checkbox's position in its instrument's list, so a true third
                // box under LVPhasor gives {"inst":"phasor","tableIndex":2}.
                for (int j = 0; j < enabledList.Count; j++)
                {
                    if (enabledList[j].InnerText == "true") //If that checkbox is true, add to list of active data targets
                    { targets += "{\"inst\":\"" + inst + "\",\"tableIndex\":" + j + "},"; }
                }
            }
            // With no true checkbox, targets stays empty and colTarget becomes an empty array.
            if (targets.Length > 0)
                targets = targets.Remove(targets.Length - 1, 1); //Remove the extra comma
            return targets;
        }

        public override string ImportData()
        {
            if (IsNodeEmpty()) return "\"dataTable\":null";
            string data = "\"dataTable\":{\"colTarget\":[" + GetColTargets() + "]," +
                            WindowLocation + "," + WindowSize + "}"; 
            return data;
        }
    }
}
