/*
 * Checks how ImportDAI converts a settings file. Each test wraps its elements in a DaiSettings
 * root, runs the import and parses the JSON text back, so members are read as dictionaries, arrays
 * and numbers. The tests cover a full file, an unknown units value with missing sections, and a
 * file without a version.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web.Script.Serialization;
using System.Xml;
using DalsaNo;
using DalsaNo.Resources.Translations;
using Xunit;

public class ImportDAITests
{
    /// <summary>
    /// Every instrument section uses this fragment; X and Y come back as windowPos, and Width and
    /// Height as windowSize.
    /// </summary>
    private const string Window = "<WindowLocation><X>10</X><Y>20</Y></WindowLocation><WindowSize><Width>300</Width><Height>200</Height></WindowSize>";

    private static Dictionary<string, object> Import(string settings)
    {
        XmlDocument doc = new XmlDocument();
        doc.LoadXml("<DaiSettings>" + settings + "</DaiSettings>");
        // JavaScriptSerializer gives Dictionary<string, object> for objects, object[] for arrays
        // and int for whole numbers, hence the casts.
        return (Dictionary<string, object>)new JavaScriptSerializer().DeserializeObject(new ImportDAI(doc).ImportData());
    }

    [Fact]
    public void SettingsFileBecomesOneJsonObject()
    {
        Dictionary<string, object> json = Import("<DaiVersion>3</DaiVersion><Units>1</Units>" +
            "<Metering>" + Window + "</Metering><Scope>" + Window + "</Scope>" +
            "<DataTable><instrument><ArrayOfString><string>LVPhasor</string></ArrayOfString><ArrayOfString><string>LVMeteringEms</string></ArrayOfString></instrument>" +
            "<enabled><ArrayOfBoolean><boolean>false</boolean><boolean>true</boolean></ArrayOfBoolean><ArrayOfBoolean><boolean>true</boolean></ArrayOfBoolean></enabled>" +
            Window + "</DataTable>");

        Assert.Equal("3", json["units"]);
        Dictionary<string, object> metering = (Dictionary<string, object>)json["metering"];
        Assert.Equal(20, ((Dictionary<string, object>)metering["windowPos"])["y"]);
        Assert.Equal(300, ((Dictionary<string, object>)((Dictionary<string, object>)json["scope"])["windowSize"])["width"]);
        // No Phasor element was given, so the key is present with a null value; an absent key
        // would make the indexer throw.
        Assert.Null(json["phasor"]);
        object[] columns = (object[])((Dictionary<string, object>)json["dataTable"])["colTarget"];
        Assert.Equal(2, columns.Length);
        Assert.Equal("phasor", ((Dictionary<string, object>)columns[0])["inst"]);
        Assert.Equal(1, ((Dictionary<string, object>)columns[0])["tableIndex"]);
        Assert.Equal("metering", ((Dictionary<string, object>)columns[1])["inst"]);
    }

    [Fact]
    public void UnknownUnitsFallBackAndMissingSectionsAreNull()
    {
        Dictionary<string, object> json = Import("<DaiVersion>3</DaiVersion><Units>7</Units>");

        Assert.Equal("2", json["units"]);
        Assert.Null(json["scope"]);
        Assert.Null(json["dataTable"]);
    }

    [Fact]
    public void FileWithoutVersionIsCorrupted()
    {
        // Assert.Throws matches the exact Exception type, not a subclass, and the message must be
        // the localized corruption text.
        Exception e = Assert.Throws<Exception>(() => Import("<Units>1</Units>"));
        Assert.Equal(GaltaRelEmsWebServerRes.DAIFileCorrupted, e.Message);
    }
}
