/*
 * Keeps per-user state for a web session in the ASP.NET session store and declares the hooks each
 * concrete session kind fills in: authentication, validation, logout, and the script and HTML it
 * serves. Saved workspace pieces are stored under fixed keys. They are reassembled into one JSON
 * object string from the session, from an uploaded XML string or from an XML file on the server.
 * DoCalculs is the main request path: it validates the session through the subclass, throttles
 * calls with a stored timestamp, then drives a per-session CalculsWrapper and returns an object
 * array whose first element tells success. Two tick timestamps kept in the session drive expiry
 * and throttling, and calculation failures are written to a shared daily log file.
 */
using DalsaNo.Resources.Translations;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Reflection;
using System.Text;
using System.Web;
using System.Web.SessionState;
using System.Xml;

namespace DalsaNo
{
    /// <summary>
    /// Almost every member reads HttpContext.Current, so calls must happen inside a request that
    /// has session state enabled; ClearSaveFolder instead works from the session object it is
    /// given.
    /// </summary>
    public abstract class EmsSession
    {
        /// <summary>
        /// Each value other than None carries a Display description that GetSessionErrorMessage
        /// turns into a localized message through the resource class; None has no attribute and
        /// yields an empty message.
        /// </summary>
        protected enum SessionError
        {
            None = 0,

            [Display(Description = "NotAuthenticated", ResourceType = typeof(GaltaRelEmsWebServerRes))]
            NotAuthenticated,

            [Display(Description = "SessionExpired", ResourceType = typeof(GaltaRelEmsWebServerRes))]
            Expired,

            [Display(Description = "HardLockNotFound", ResourceType = typeof(GaltaRelEmsWebServerRes))]
            HardLockNotFound,

            [Display(Description = "HardLockDisconnected", ResourceType = typeof(GaltaRelEmsWebServerRes))]
            HardLockDisconnected
        };

        /// <summary>
        /// Session keys; authorized and calculs are protected so subclasses store their login flag
        /// and calculation wrapper under the same names this class reads.
        /// </summary>
        protected static string authorized = "authorized";
        protected static string calculs = "calculs";
        private static string lastContextTimestamp = "lastContextTimestamp";
        private static string lastCalculsTimestamp = "lastCalculsTimestamp";
        private static string saveFilePath = "saveFilePath";
        private static string clientClosed = "clientClosed";

        /// <summary>
        /// Minimum milliseconds between two calculations, compared in IsReadyForCalcul.
        /// </summary>
        private static double minCalculsInterval = 100;
        /// <summary>
        /// Hours allowed since the last context timestamp before IsSessionExpired reports true.
        /// </summary>
        private static double maxEmsSessionHours = 8;
        /// <summary>
        /// Session.Timeout is in minutes: 8 * 60 * 2 = 960, so the server-side session outlives the
        /// 8-hour expiry window and the stored timestamp check is reached first.
        /// </summary>
        private static int httpSessionTimeout = (int)(maxEmsSessionHours * 60 * 2);

        // ~~~~~~~~~~~~~~~~~~ EMS ABSTRACT SESSION METHODS ~~~~~~~~~~~~~~~~~

        public abstract void InitSession();
        public abstract bool IsSessionAuthenticated();
        public abstract string InitSaveFolderName();
        /// <summary>
        /// Called first by DoCalculs; any value other than None stops the calculation, and the
        /// value's Display description is sent back to the client.
        /// </summary>
        protected abstract SessionError ValidateSession();
        public abstract void LogoutSession(HttpSessionState session);

        /// <summary>
        /// These return markup that pages embed, letting each session kind load its own scripts and
        /// login interface.
        /// </summary>
        public abstract string OtherJavascriptFiles();
        public abstract string JavascriptBundleFile();

        public abstract string SignInMenuHTML();
        public abstract string LoginDialogHTML();

        // ~~~~~~~~~~~~~~~~~~ SESSION ERROR MANAGEMENT ~~~~~~~~~~~~~~~~

        private string GetSessionErrorMessage(SessionError error)
        {
            // Reflects on the enum field named by the value to read its Display attribute;
            // GetDescription resolves the text through the ResourceType given in that attribute.
            FieldInfo fieldInfo = error.GetType().GetField(error.ToString());
            DisplayAttribute attrib = (DisplayAttribute)Attribute.GetCustomAttribute(fieldInfo, typeof(DisplayAttribute));
            string message = "";
            if (attrib != null)
            {
                message = attrib.GetDescription();
            }
            return message;
        }

        // ~~~~~~~~~~~~~~~~~~ SESSION TIMEOUT MANAGEMENT ~~~~~~~~~~~~~~~~

        public void SetSessionTimeout()
        {
            // Affects only the session of the current request.
            HttpContext.Current.Session.Timeout = EmsSession.httpSessionTimeout;
        }

        // ~~~~~~~~~~~~~~~~~~ LOAD/CLEAR SAVE FOLDER ~~~~~~~~~~~~~~~~

        public string GetSaveFolderName()
        {
            // Requires SetSaveFolderName to have stored a value first, because ToString is called
            // on the session entry and a null entry throws.
            return HttpContext.Current.Session[EmsSession.saveFilePath].ToString();
        }

        public void SetSaveFolderName(string folder)
        {
            HttpContext.Current.Session[EmsSession.saveFilePath] = folder;
        }

        /// <summary>
        /// Deletes the files directly inside save\&lt;SessionID&gt; under Global.ServerPath, then
        /// the folder itself. Any exception is caught and ignored, so a failed delete leaves
        /// whatever remained on disk and the caller is not told.
        /// </summary>
        public virtual void ClearSaveFolder(HttpSessionState session)
        {
            string userId = "", subFolder;
            userId = session.SessionID;
            subFolder = Global.ServerPath + @"save\" + userId;
            if (Directory.Exists(subFolder)){
                subFolder = Global.ServerPath + @"save\" + userId;
                try
                {
                    DirectoryInfo dir = new DirectoryInfo(subFolder);
                    foreach (var file in dir.GetFiles())
                    {
                        file.Delete();
                    }
                    Directory.Delete(subFolder);
                }
                catch(Exception){ }
            }
        }

        // ~~~~~~~~~~~~~~~~~~ SESSION TIMESPAN OPERATIONS ~~~~~~~~~~~~~~~~

        public void SetContextTimestamp()
        {
            // Stores the start time of the current request (HttpContext.Timestamp), not the moment
            // of the call, as 100 ns ticks; the readers cast it back to long.
            HttpContext.Current.Session[EmsSession.lastContextTimestamp] = HttpContext.Current.Timestamp.Ticks;
        }

        public void SetCalculsTimestamp()
        {
            // Same tick format; IsReadyForCalcul measures the throttle interval from this value.
            HttpContext.Current.Session[EmsSession.lastCalculsTimestamp] = HttpContext.Current.Timestamp.Ticks;
        }

        /// <summary>
        /// Returns the request time minus the saved ticks. Without a saved timestamp it returns one
        /// day, which exceeds the 8-hour limit, so a session that never recorded context counts as
        /// expired.
        /// </summary>
        public TimeSpan TimeSpanSinceLastContextSave()
        {
            TimeSpan span = new TimeSpan();
            if (HttpContext.Current.Session[EmsSession.lastContextTimestamp] != null)
            {
                span = new TimeSpan(HttpContext.Current.Timestamp.Ticks - ((long)HttpContext.Current.Session[EmsSession.lastContextTimestamp]));
            }
            else
                span = TimeSpan.FromDays(1);
            return span;
        }

        public bool IsSessionExpired()
        {
            if (TimeSpanSinceLastContextSave().TotalHours > maxEmsSessionHours)
                return true;
            return false;
        }


        // ~~~~~~~~~~~~~~~~~~ EMS SESSIONS OPERATIONS ~~~~~~~~~~~~~~~~

        public bool IsSessionValueEmpty(string sessionKey)
        {
            // Treats null, empty text and the empty JSON literals [] and {} as empty; any other
            // text, including "[ ]" with a space, counts as a value.
            return (HttpContext.Current.Session[sessionKey] == null ||
                 HttpContext.Current.Session[sessionKey].ToString() == "" ||
                 HttpContext.Current.Session[sessionKey].ToString() == "[]" ||
                 HttpContext.Current.Session[sessionKey].ToString() == "{}");
        }

        /// <summary>
        /// True when at least one of the listed keys holds a value; LoadFromSession returns an
        /// empty string when this is false.
        /// </summary>
        public bool IsSessionSaved()
        {
            return !(IsSessionValueEmpty("modules") &&
                IsSessionValueEmpty("linkers") &&
                IsSessionValueEmpty("dataTableSettings") &&
                IsSessionValueEmpty("harmonicSettings") &&
                IsSessionValueEmpty("meteringSettings") &&
                IsSessionValueEmpty("phasorSettings") &&
                IsSessionValueEmpty("scopeSettings") &&
                IsSessionValueEmpty("multimetersSettings") &&
                IsSessionValueEmpty("openedInstruments"));
        }

        /// <summary>
        /// The 8-hour expiry window counts from the last SetContextTimestamp call, and this method
        /// makes that call on every save, so regular saves keep the session alive.
        /// </summary>
        public void SaveInSession(string sessionKey, string sessionValue)
        {
            HttpContext.Current.Session[sessionKey] = sessionValue;
            SetContextTimestamp();
        }

        /// <summary>
        /// Parses an XML string whose GALTARELWeb children each hold JSON text, and returns
        /// object[2]: {true, JSON object string} or {false, exception message}. Each child's inner
        /// text is pasted unquoted, so it must already be valid JSON. Absent children get {}, or []
        /// for dataTableSettings and meteringSettings. For example, a document holding only
        /// &lt;linkers&gt;[1]&lt;/linkers&gt; yields
        /// {"modules":{},"linkers":[1],"dataTableSettings":[],...}.
        /// </summary>
        public object Load(string data)
        {
            string strTmp = "";
            try
            {
                byte[] encodedDataAsBytes;
                MemoryStream saxDataStream;

                encodedDataAsBytes = Encoding.UTF8.GetBytes(data);
                saxDataStream = new System.IO.MemoryStream(encodedDataAsBytes);
                saxDataStream.Flush();
                saxDataStream.Position = 0;

                XmlDocument xmlDoc = new XmlDocument();
                // With no resolver, the parser does not fetch external DTDs or entities named in
                // the uploaded text.
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(saxDataStream);

                // These are absolute paths from the document root, so if the root element is not
                // GALTARELWeb every node is null and every key takes its default.
                XmlNode modulesNode = xmlDoc.DocumentElement.SelectSingleNode("/GALTARELWeb/modules");
                XmlNode linkersNode = xmlDoc.DocumentElement.SelectSingleNode("/GALTARELWeb/linkers");
                XmlNode dataTableSettingsNode = xmlDoc.DocumentElement.SelectSingleNode("/GALTARELWeb/dataTableSettings");
                XmlNode harmonicSettingsNode = xmlDoc.DocumentElement.SelectSingleNode("/GALTARELWeb/harmonicSettings");
                XmlNode meteringSettingsNode = xmlDoc.DocumentElement.SelectSingleNode("/GALTARELWeb/meteringSettings");
                XmlNode meteringLayoutNode = xmlDoc.DocumentElement.SelectSingleNode("/GALTARELWeb/meteringLayout");
                XmlNode phasorSettingsNode = xmlDoc.DocumentElement.SelectSingleNode("/GALTARELWeb/phasorSettings");
                XmlNode scopeSettingsNode = xmlDoc.DocumentElement.SelectSingleNode("/GALTARELWeb/scopeSettings");
                XmlNode multimetersSettingsNode = xmlDoc.DocumentElement.SelectSingleNode("/GALTARELWeb/multimetersSettings");
                XmlNode openedInstrumentsNode = xmlDoc.DocumentElement.SelectSingleNode("/GALTARELWeb/openedInstruments");

                // Keys are written in a fixed order, and the last one closes without a trailing
                // comma.
                strTmp += "{\"modules\":" + ((modulesNode != null) ? modulesNode.InnerText : "{}") + ",";
                strTmp += "\"linkers\":" + ((linkersNode != null) ? linkersNode.InnerText : "{}") + ",";
                strTmp += "\"dataTableSettings\":" + ((dataTableSettingsNode != null) ? dataTableSettingsNode.InnerText : "[]") + ",";
                strTmp += "\"harmonicSettings\":" + ((harmonicSettingsNode != null) ? harmonicSettingsNode.InnerText : "{}") + ",";
                strTmp += "\"meteringSettings\":" + ((meteringSettingsNode != null) ? meteringSettingsNode.InnerText : "[]") + ",";
                strTmp += "\"meteringLayout\":" + ((meteringLayoutNode != null) ? meteringLayoutNode.InnerText : "{}") + ",";
                strTmp += "\"phasorSettings\":" + ((phasorSettingsNode != null) ? phasorSettingsNode.InnerText : "{}") + ",";
                strTmp += "\"scopeSettings\":" + ((scopeSettingsNode != null) ? scopeSettingsNode.InnerText : "{}") + ",";
                strTmp += "\"multimetersSettings\":" + ((multimetersSettingsNode != null) ? multimetersSettingsNode.InnerText : "{}") + ",";
                strTmp += "\"openedInstruments\":" + ((openedInstrumentsNode != null) ? openedInstrumentsNode.InnerText : "{}");
                strTmp += "}";

            }
            catch (Exception e)
            {
                return new object[2] { false, e.Message };
            }

            return new object[2] { true, strTmp };
        }

        /// <summary>
        /// Builds the same JSON shape, key order and defaults as Load, from values stored with
        /// SaveInSession; stored values are inserted as raw JSON text.
        /// </summary>
        public string LoadFromSession()
        {
            if (IsSessionSaved())
            {
                string strTmp = "{\"modules\":" + ((IsSessionValueEmpty("modules")) ? "{}" : HttpContext.Current.Session["modules"].ToString()) + ",";
                strTmp += "\"linkers\":" + ((IsSessionValueEmpty("linkers")) ? "{}" : HttpContext.Current.Session["linkers"].ToString()) + ",";
                strTmp += "\"dataTableSettings\":" + ((IsSessionValueEmpty("dataTableSettings")) ? "[]" : HttpContext.Current.Session["dataTableSettings"].ToString()) + ",";
                strTmp += "\"harmonicSettings\":" + ((IsSessionValueEmpty("harmonicSettings")) ? "{}" : HttpContext.Current.Session["harmonicSettings"].ToString()) + ",";
                strTmp += "\"meteringSettings\":" + ((IsSessionValueEmpty("meteringSettings")) ? "[]" : HttpContext.Current.Session["meteringSettings"].ToString()) + ",";
                strTmp += "\"meteringLayout\":" + ((IsSessionValueEmpty("meteringLayout")) ? "{}" : HttpContext.Current.Session["meteringLayout"].ToString()) + ",";
                strTmp += "\"phasorSettings\":" + ((IsSessionValueEmpty("phasorSettings")) ? "{}" : HttpContext.Current.Session["phasorSettings"].ToString()) + ",";
                strTmp += "\"scopeSettings\":" + ((IsSessionValueEmpty("scopeSettings")) ? "{}" : HttpContext.Current.Session["scopeSettings"].ToString()) + ",";
                strTmp += "\"multimetersSettings\":" + ((IsSessionValueEmpty("multimetersSettings")) ? "{}" : HttpContext.Current.Session["multimetersSettings"].ToString()) + ",";
                strTmp += "\"openedInstruments\":" + ((IsSessionValueEmpty("openedInstruments")) ? "{}" : HttpContext.Current.Session["openedInstruments"].ToString()) + "}";
                return strTmp;
            }
            return "";
        }

        /// <summary>
        /// Same conversion and result array as Load, but it reads the XML from a file path on the
        /// server; the filename goes straight to XmlDocument.Load.
        /// </summary>
        public object LoadFromServer(string filename)
        {
            string strTmp = "";
            try
            {
                XmlDocument xmlDoc = new XmlDocument();

                xmlDoc.Load(filename);

                XmlNode modulesNode = xmlDoc.DocumentElement.SelectSingleNode("/GALTARELWeb/modules");
                XmlNode linkersNode = xmlDoc.DocumentElement.SelectSingleNode("/GALTARELWeb/linkers");
                XmlNode dataTableSettingsNode = xmlDoc.DocumentElement.SelectSingleNode("/GALTARELWeb/dataTableSettings");
                XmlNode harmonicSettingsNode = xmlDoc.DocumentElement.SelectSingleNode("/GALTARELWeb/harmonicSettings");
                XmlNode meteringSettingsNode = xmlDoc.DocumentElement.SelectSingleNode("/GALTARELWeb/meteringSettings");
                XmlNode meteringLayoutNode = xmlDoc.DocumentElement.SelectSingleNode("/GALTARELWeb/meteringLayout");
                XmlNode phasorSettingsNode = xmlDoc.DocumentElement.SelectSingleNode("/GALTARELWeb/phasorSettings");
                XmlNode scopeSettingsNode = xmlDoc.DocumentElement.SelectSingleNode("/GALTARELWeb/scopeSettings");
                XmlNode multimetersSettingsNode = xmlDoc.DocumentElement.SelectSingleNode("/GALTARELWeb/multimetersSettings");
                XmlNode openedInstrumentsNode = xmlDoc.DocumentElement.SelectSingleNode("/GALTARELWeb/openedInstruments");

                strTmp += "{\"modules\":" + ((modulesNode != null) ? modulesNode.InnerText : "{}") + ",";
                strTmp += "\"linkers\":" + ((linkersNode != null) ? linkersNode.InnerText : "{}") + ",";
                strTmp += "\"dataTableSettings\":" + ((dataTableSettingsNode != null) ? dataTableSettingsNode.InnerText : "[]") + ",";
                strTmp += "\"harmonicSettings\":" + ((harmonicSettingsNode != null) ? harmonicSettingsNode.InnerText : "{}") + ",";
                strTmp += "\"meteringSettings\":" + ((meteringSettingsNode != null) ? meteringSettingsNode.InnerText : "[]") + ",";
                strTmp += "\"meteringLayout\":" + ((meteringLayoutNode != null) ? meteringLayoutNode.InnerText : "{}") + ",";
                strTmp += "\"phasorSettings\":" + ((phasorSettingsNode != null) ? phasorSettingsNode.InnerText : "{}") + ",";
                strTmp += "\"scopeSettings\":" + ((scopeSettingsNode != null) ? scopeSettingsNode.InnerText : "{}") + ",";
                strTmp += "\"multimetersSettings\":" + ((multimetersSettingsNode != null) ? multimetersSettingsNode.InnerText : "{}") + ",";
                strTmp += "\"openedInstruments\":" + ((openedInstrumentsNode != null) ? openedInstrumentsNode.InnerText : "{}");
                strTmp += "}";

            }
            catch (Exception e)
            {
                return new object[2] { false, e.Message };
            }

            return new object[2] { true, strTmp };
        }
        /// <summary>
        /// Does nothing unless the subclass reports the session authenticated; otherwise it nulls
        /// the keys that IsSessionSaved checks, so IsSessionSaved then returns false.
        /// </summary>
        public void ClearSessionSave()
        {
            if (!IsSessionAuthenticated())
                return;
            HttpContext.Current.Session["modules"] = null;
            HttpContext.Current.Session["linkers"] = null;
            HttpContext.Current.Session["dataTableSettings"] = null;
            HttpContext.Current.Session["harmonicSettings"] = null;
            HttpContext.Current.Session["meteringSettings"] = null;
            HttpContext.Current.Session["phasorSettings"] = null;
            HttpContext.Current.Session["scopeSettings"] = null;
            HttpContext.Current.Session["multimetersSettings"] = null;
            HttpContext.Current.Session["openedInstruments"] = null;
        }

        // ~~~~~~~~~~~~~~~~~~ CALCULS MANAGEMENT ~~~~~~~~~~~~~~~~

        public bool IsReadyForCalcul()
        {
            // Returns false when no calculation timestamp exists, and true only once 100 ms have
            // passed since it. Example: saved at tick T, a request at T + 500000 ticks is 50 ms
            // later and gets false; at T + 1000000 ticks, exactly 100 ms, it gets true.
            if (HttpContext.Current.Session[EmsSession.lastCalculsTimestamp] != null)
            {
                TimeSpan span = new TimeSpan(HttpContext.Current.Timestamp.Ticks - ((long)HttpContext.Current.Session[EmsSession.lastCalculsTimestamp]));
                if (span.TotalMilliseconds >= EmsSession.minCalculsInterval)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Reuses the session's CalculsWrapper or creates and stores one, so successive calls in
        /// one session share a single instance.
        /// </summary>
        public CalculsWrapper GetValidCalculsWrapper()
        {
            CalculsWrapper calculsWrapper = (CalculsWrapper)HttpContext.Current.Session[EmsSession.calculs];
            if (calculsWrapper == null)
            {
                calculsWrapper = new CalculsWrapper();
                HttpContext.Current.Session[EmsSession.calculs] = calculsWrapper;
            }

            return calculsWrapper;
        }

        /// <summary>
        /// Result arrays by case: session error gives {false, message, "session error"}; throttled
        /// gives {false, "skip", "not ready", last calculation ticks}; identify or resolve failure
        /// gives {false, "skip", reason}; success gives {true, module parameters JSON, internal
        /// values JSON}, plus linker codes JSON and measured-voltage linker JSON when identifyStep
        /// is true; an unexpected exception gives {false, generic message}.
        /// </summary>
        public object DoCalculs(List<int[]> codesLinkers, List<double[]> parametersModules, int[] codesLinkersWithMeasuredVLTG, bool identifyStep)
        {
            SessionError sessionError = ValidateSession();
            if (sessionError != SessionError.None)
            {
                object[] result = new object[3];
                result[0] = false;
                result[1] = GetSessionErrorMessage(sessionError);
                result[2] = "session error";
                return result;
            }

            if (!IsReadyForCalcul())
            {
                object[] result = new object[4];
                result[0] = false;
                result[1] = "skip";
                result[2] = "not ready";
                result[3] = HttpContext.Current.Session[lastCalculsTimestamp];
                return result;
            }

            System.Web.Script.Serialization.JavaScriptSerializer jsonParser = new System.Web.Script.Serialization.JavaScriptSerializer();
            CalculsWrapper calculsWrapper = GetValidCalculsWrapper();
            List<float[]> internalValues = new List<float[]>();

            string jsonCodesLinkers = "", jsonCodesLinkersWMV = "";

            // Allocates NB_ACQ_VALUES rows of four floats; Resolve receives this list, and it is
            // serialized into the result.
            for (int i = 0; i < CalculsWrapper.NB_ACQ_VALUES; i++)
            {
                internalValues.Add(new float[4]);
            }

            try
            {
                WrapperStatus status = new WrapperStatus();
                // When identifyStep is set, IdentifyAndBuild runs before Resolve, and its failure
                // returns before the calculation timestamp is updated.
                if (identifyStep)
                {
                    status = calculsWrapper.IdentifyAndBuild(codesLinkers, parametersModules, codesLinkersWithMeasuredVLTG);
                    if (status.GetCode() != 0)
                    {
                        ShowError(status.GetMessage());
                        object[] result = new object[3];
                        result[0] = false;
                        result[1] = "skip";
                        result[2] = "error in identify and build: " + status.GetMessage();
                        return result;
                    }
                    jsonCodesLinkers = jsonParser.Serialize(codesLinkers);
                    jsonCodesLinkersWMV = jsonParser.Serialize(codesLinkersWithMeasuredVLTG);
                }
                // The timestamp is taken before Resolve, so a failing Resolve still starts a new
                // 100 ms wait.
                SetCalculsTimestamp();
                status = calculsWrapper.Resolve(codesLinkers, parametersModules, internalValues, codesLinkersWithMeasuredVLTG);
                if (status.GetCode() != 0)
                {
                    ShowError(status.GetMessage());
                    object[] result = new object[3];
                    result[0] = false;
                    result[1] = "skip";
                    result[2] = "error in resolve: " + status.GetMessage();
                    return result;
                }

                // This is a textual replace on the whole serialized string: every occurrence of
                // NaN in the JSON becomes 0.
                var jsonMVA = jsonParser.Serialize(parametersModules).Replace("NaN", "0");
                var jsonInternalValues = jsonParser.Serialize(internalValues);

                if (identifyStep)
                {
                    object[] result = new object[5];
                    result[0] = true;
                    result[1] = jsonMVA;
                    result[2] = jsonInternalValues;
                    result[3] = jsonCodesLinkers;
                    result[4] = jsonCodesLinkersWMV;
                    return result;
                }
                else
                {
                    object[] result = new object[3];
                    result[0] = true;
                    result[1] = jsonMVA;
                    result[2] = jsonInternalValues;
                    return result;
                }
            }
            catch (Exception e)
            {
                // The exception text goes only to the log; the client receives a fixed message.
                WriteLog("Error in equations: " + e.Message);
                object[] result = new object[2];
                result[0] = false;
                result[1] = "Unknown error in equations!";
                return result;
            }
        }

        // ~~~~~~~~~~~~~~~~~~ CALCULS EXCEPTION MANAGEMENT ~~~~~~~~~~~~~~~~

        private static object logMutex = new object();

        /// <summary>
        /// The lock is shared by all EmsSession objects, so it serializes every write to the log.
        /// One file is written per day, named by local date, e.g. GALTARELWeb-2020-03-07.log.
        /// </summary>
        public void WriteLog(string message)
        {
            lock (logMutex)
            {
                DateTime current = DateTime.Now;
                if (!Directory.Exists(Global.ServerPath + "log"))
                    Directory.CreateDirectory(Global.ServerPath + "log");

                // Manual zero padding: a day of 7 becomes 07 and an hour of 9 becomes 09, while
                // the year is written unpadded.
                string day = (current.Day < 10) ? "0" + current.Day : "" + current.Day;
                string month = (current.Month < 10) ? "0" + current.Month : "" + current.Month;
                string hours = (current.Hour < 10) ? "0" + current.Hour : "" + current.Hour;
                string minutes = (current.Minute < 10) ? "0" + current.Minute : "" + current.Minute;
                string seconds = (current.Second < 10) ? "0" + current.Second : "" + current.Second;

                // Append mode.
                using (StreamWriter stream = new StreamWriter(Global.ServerPath + "log\\GALTARELWeb-" + current.Year + "-" + month + "-" + day + ".log", true))
                {
                    stream.WriteLine(current.Year + "-" + month + "-" + day + " " + hours + ":" + minutes + ":" + seconds + " " + message);
                }
            }
        }

        /// <summary>
        /// Prefixes the status message and appends blank lines that separate entries in the log.
        /// </summary>
        private void ShowError(string message)
        {
            string errorMessage = "Exception in equations : " + message + ".\n\n\n";
            WriteLog(errorMessage);
        }

        // ~~~~~~~~~~~~~~~~~~ BEFOREUNLOAD MANAGEMENT ~~~~~~~~~~~~~~~~

        public bool ClientIsClosed
        {
            // Reads true when the flag was never stored, so a new session counts as closed until
            // something sets it to false.
            get
            {
                if (HttpContext.Current.Session[EmsSession.clientClosed] != null)
                    return (bool)HttpContext.Current.Session[EmsSession.clientClosed];
                else
                    return true;
            }
            set
            {
                HttpContext.Current.Session[EmsSession.clientClosed] = value;
            }
        }
    }
}
