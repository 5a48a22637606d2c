/*
 * Drives the page methods and the shared session object through hand-built requests, without a web
 * server. One in-memory session container lasts through a test, and each simulated request
 * installs a new HttpContext that carries it. Sessions start through Global's own handler.
 * KeyedSession reaches the solver past validation and sign-in, while calls through Default meet
 * the key check with no key present.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Web;
using System.Web.SessionState;
using DalsaNo;
using DalsaNo.Resources.Translations;
using Xunit;

/// <summary>
/// The one place a test passes the key: a session whose validation and sign-in always succeed.
/// </summary>
class KeyedSession : HASPEmsSession
{
    /// <summary>
    /// Answering None lets DoCalculs go past the checks that, through Default, answer
    /// SessionExpired or HardLockDisconnected.
    /// </summary>
    protected override SessionError ValidateSession()
    {
        return SessionError.None;
    }

    public override bool IsSessionAuthenticated()
    {
        return true;
    }
}

/// <summary>
/// Starts sessions through Global's own session-start handler.
/// </summary>
class Application : Global
{
    public void StartSession()
    {
        // Session_Start is protected in Global, so this subclass exposes it; it acts on the static
        // EmsSession, so it does not matter which instance calls it.
        Session_Start(this, EventArgs.Empty);
    }
}

public class SessionTests
{
    static SessionTests()
    {
        // Outside a host HttpRuntime knows no application, and the JSON serializer cannot read
        // its configuration: these are the values that a host gives it.
        AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
        AppDomain.CurrentDomain.SetData(".appVPath", "/");
    }

    /// <summary>
    /// The arguments are a random id, empty items, a 20-minute timeout, a new session, cookie mode,
    /// in-process state and not read-only.
    /// </summary>
    private HttpSessionStateContainer session = new HttpSessionStateContainer(Guid.NewGuid().ToString("N"),
        new SessionStateItemCollection(), new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false);

    // Each call stands for one request of the client, stamped with the time it is made.
    private void Request()
    {
        HttpContext context = new HttpContext(new HttpRequest("", "http://localhost/Default.aspx", ""), new HttpResponse(new StringWriter()));
        // Every context gets the same container, so values saved in one request are seen in the
        // next.
        SessionStateUtility.AddHttpSessionStateToContext(context, session);
        HttpContext.Current = context;
    }

    private void StartSession()
    {
        Request();
        new Application().StartSession();
    }

    private static string TodaysLog()
    {
        // A test reads the length before a call and the substring after it, so it checks only the
        // text that call added; a missing file counts as empty.
        string path = Global.ServerPath + "log\\GALTARELWeb-" + DateTime.Now.ToString("yyyy-MM-dd") + ".log";
        return File.Exists(path) ? File.ReadAllText(path) : "";
    }

    private static List<int[]> Linkers(int module)
    {
        // One linker joins module 0, terminal 1 to the given module, terminal 0. With the two
        // modules below, index 1 is in range and index 4 is not, since 4 >= 2.
        return new List<int[]> { new int[] { 0, 1, module, 0 } };
    }

    private static List<double[]> Modules()
    {
        return new List<double[]> { new double[] { 120 }, new double[] { 5, 2 } };
    }

    [Fact]
    public void SignInWithoutKeyFailsAndLogsTheKeyStatus()
    {
        StartSession();
        int logged = TodaysLog().Length;
        object[] result = (object[])Default.Login();

        Assert.Equal(false, result[0]);
        Assert.Equal(GaltaRelEmsWebServerRes.HardLockNotFound, result[1]);
        Assert.Contains(": (HASP) ", TodaysLog().Substring(logged));
        Assert.Equal("{\"isTrial\":false,\"isExpired\":false,\"daysToExpiration\":0}", Default.GetLicenseInfo());
    }

    [Fact]
    public void SolverAnswersSessionErrorsWithoutKeyOrWhenExpired()
    {
        // No session was started for this request, so the session is reported expired.
        Request();
        object[] expired = (object[])Default.DoCalculs(Linkers(1), Modules(), new int[0], true);
        Assert.Equal(GaltaRelEmsWebServerRes.SessionExpired, expired[1]);

        StartSession();
        object[] noKey = (object[])Default.DoCalculs(Linkers(1), Modules(), new int[0], true);
        Assert.Equal(new object[] { false, GaltaRelEmsWebServerRes.HardLockDisconnected, "session error" }, noKey);
    }

    [Fact]
    public void SolverRunsBehindTheKeyThrottlesAndLogsItsErrors()
    {
        KeyedSession keyed = new KeyedSession();
        StartSession();
        // Each call meant to run follows a 120 ms pause and a fresh request; the immediate repeat
        // below shows what a call without the pause gets.
        Thread.Sleep(120);
        Request();
        object[] result = (object[])keyed.DoCalculs(Linkers(1), Modules(), new int[] { 0 }, true);
        Assert.Equal(5, result.Length);
        Assert.Equal(true, result[0]);
        // Item 1 echoes the modules as JSON and item 3 the linkers, unchanged.
        Assert.Equal("[[120],[5,2]]", result[1]);
        Assert.Equal("[[0,1,1,0]]", result[3]);

        object[] again = (object[])keyed.DoCalculs(Linkers(1), Modules(), new int[] { 0 }, true);
        Assert.Equal("skip", again[1]);
        Assert.Equal("not ready", again[2]);

        Thread.Sleep(120);
        Request();
        int logged = TodaysLog().Length;
        // Module index 4 among two modules makes Identify fail; its message is both returned and
        // logged.
        object[] error = (object[])keyed.DoCalculs(Linkers(4), Modules(), new int[] { 0 }, true);
        Assert.Equal("error in identify and build: Array out of bounds in \"Identify\"", error[2]);
        Assert.Contains("Exception in equations : Array out of bounds in \"Identify\"", TodaysLog().Substring(logged));

        Thread.Sleep(120);
        Request();
        // With identifyStep false only Resolve runs, so the error is Resolve's.
        object[] resolveError = (object[])keyed.DoCalculs(Linkers(4), Modules(), new int[] { 0 }, false);
        Assert.Equal("error in resolve: Array out of bounds in \"Resolve\"", resolveError[2]);
    }

    [Fact]
    public void WorkspaceIsSavedInTheSessionAndClearedOnlyWhenSignedIn()
    {
        StartSession();
        Assert.Equal("", Default.LoadFromSession());
        Default.SaveInSession("modules", "[1]");
        Default.SaveInSession("linkers", "[[0,1,1,0]]");
        // Keys that were never saved are filled with empty arrays or objects, in this fixed order.
        string saved = "{\"modules\":[1],\"linkers\":[[0,1,1,0]],\"dataTableSettings\":[],\"harmonicSettings\":{},\"meteringSettings\":[]," +
            "\"meteringLayout\":{},\"phasorSettings\":{},\"scopeSettings\":{},\"multimetersSettings\":{},\"openedInstruments\":{}}";
        Assert.Equal(saved, Default.LoadFromSession());

        Default.ClearSessionSave();
        // Through Default the user is not signed in, so clearing leaves the save in place.
        Assert.Equal(saved, Default.LoadFromSession());
        new KeyedSession().ClearSessionSave();
        Assert.Equal("", Default.LoadFromSession());
    }

    [Fact]
    public void WorkspaceOpensFromPostedXmlOrAServerFile()
    {
        StartSession();
        string xml = "<GALTARELWeb><modules>[1]</modules><meteringSettings>[2]</meteringSettings></GALTARELWeb>";
        object[] loaded = (object[])Default.Load(xml);
        Assert.Equal(true, loaded[0]);
        // Elements missing from the XML, such as linkers, take their default values.
        Assert.StartsWith("{\"modules\":[1],\"linkers\":{},\"dataTableSettings\":[],\"harmonicSettings\":{},\"meteringSettings\":[2],", (string)loaded[1]);

        object[] broken = (object[])Default.Load("<GALTARELWeb><modules>");
        Assert.Equal(false, broken[0]);
        Assert.False(string.IsNullOrEmpty((string)broken[1]));

        File.WriteAllText(Global.ServerPath + "workspace.xml", xml);
        Assert.Equal(loaded, (object[])Default.LoadFromServer("workspace.xml"));
        Assert.Equal(false, ((object[])Default.LoadFromServer("missing.xml"))[0]);
    }

    [Fact]
    public void SessionEndRemovesTheSaveFolder()
    {
        StartSession();
        HttpSessionState state = HttpContext.Current.Session;
        string folder = Global.ServerPath + "save/" + state.SessionID;
        Directory.CreateDirectory(folder);
        File.WriteAllText(folder + "/workspace.xml", "<GALTARELWeb />");
        // Clearing the current context checks that LogoutSession removes the folder from the
        // session state alone, as in the session-end handler.
        HttpContext.Current = null;

        Global.EmsSession.LogoutSession(state);
        Assert.False(Directory.Exists(folder));
    }
}
