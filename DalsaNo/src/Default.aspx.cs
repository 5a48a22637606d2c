/*
 * Page methods that client script calls with the user's ASP.NET session enabled. All but one pass
 * their arguments to the one session object shared through Global and return its answer as it
 * comes. ImportDAI instead parses the posted settings XML here and turns it into JSON text through
 * an ImportDAI converter. LoadFromServer resolves its file name against the application root
 * first.
 */
using System;
using System.Collections.Generic;
using System.Web.Services;
using System.Xml;

namespace DalsaNo
{
    /// <summary>
    /// The main page. Its page methods pass each client call straight to the application's session
    /// object and return what it returns.
    /// </summary>
    public class Default : System.Web.UI.Page
    {
        /// <summary>
        /// Nothing runs on page load; each client call goes to the static methods below.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
        }

        // ~~~~~~~~~~~~~~~~~~ AUTHENTICATION ~~~~~~~~~~~~~~~~

        [WebMethod(EnableSession = true)]
        public static object Login()
        {
            // As the tests read it, the answer is an array: whether sign-in succeeded, then the
            // localized reason, such as HardLockNotFound when no key is present.
            return Global.EmsSession.Login();
        }

        [WebMethod(EnableSession = true)]
        public static string GetLicenseInfo()
        {
            return Global.EmsSession.GetLicenseInfo();
        }

        // ~~~~~~~~~~~~~~~~~~ CALCULS ~~~~~~~~~~~~~~~~

        [WebMethod(EnableSession = true)]
        public static object DoCalculs(List<int[]> codesLinkers, List<double[]> parametersModules, int[] codesLinkersWithMeasuredVLTG, bool identifyStep)
        {
            return Global.EmsSession.DoCalculs(codesLinkers, parametersModules, codesLinkersWithMeasuredVLTG, identifyStep);
        }

        [WebMethod(EnableSession = true)]
        public static void SetNetwork(int network)
        {
            Global.EmsSession.GetValidCalculsWrapper().SetNetwork(network);
        }

        // ~~~~~~~~~~~~~~~~~~ WORKSPACE ~~~~~~~~~~~~~~~~

        [WebMethod(EnableSession = true)]
        public static void SaveInSession(string sessionKey, string sessionValue)
        {
            Global.EmsSession.SaveInSession(sessionKey, sessionValue);
        }

        [WebMethod(EnableSession = true)]
        public static string LoadFromSession()
        {
            return Global.EmsSession.LoadFromSession();
        }

        [WebMethod(EnableSession = true)]
        public static void ClearSessionSave()
        {
            Global.EmsSession.ClearSessionSave();
        }

        [WebMethod(EnableSession = true)]
        public static object Load(string data)
        {
            return Global.EmsSession.Load(data);
        }

        [WebMethod(EnableSession = true)]
        public static object LoadFromServer(string filename)
        {
            // ServerPath ends with a separator, so "workspace.xml" opens that file in the
            // application root; for a missing file the answer's first item is false.
            return Global.EmsSession.LoadFromServer(Global.ServerPath + filename);
        }

        [WebMethod(EnableSession = true)]
        public static string ImportDAI(string data)
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver, the parser fetches no external DTD or entity that the posted text
            // names.
            doc.XmlResolver = null;
            doc.LoadXml(data);
            return new ImportDAI(doc).ImportData();
        }

        // ~~~~~~~~~~~~~~~~~~ BEFOREUNLOAD ~~~~~~~~~~~~~~~~

        [WebMethod(EnableSession = true)]
        public static void SetClientIsClosed(bool isClosed)
        {
            Global.EmsSession.ClientIsClosed = isClosed;
        }
    }
}
