/*
 * Session kind whose authorization depends on a hardware lock, kept as a HardLockWrapper in the
 * session. InitSession prepares an unauthorized session with fresh wrappers and timestamps. Login
 * checks the lock and only then marks the session authorized. ValidateSession runs before each
 * calculation and checks expiry first, then the lock. Failed lock checks are logged with their
 * status code, and logout deletes the session's save folder before logging the lock out.
 */
using DalsaNo.Resources.Translations;
using System;
using System.Web;
using System.Web.SessionState;

namespace DalsaNo
{
    public class HASPEmsSession : EmsSession
    {
        private static string hardLockWrapper = "hardLockWrapper";

        /// <summary>
        /// Only initializes a session that is not yet authorized, so calling it again after Login
        /// keeps the existing wrappers and flag.
        /// </summary>
        public override void InitSession()
        {
            if (!IsSessionAuthenticated())
            {
                HttpContext.Current.Session[EmsSession.authorized] = false;
                HttpContext.Current.Session[EmsSession.calculs] = new CalculsWrapper();
                HttpContext.Current.Session[hardLockWrapper] = new HardLockWrapper();

                SetCalculsTimestamp();
                SetContextTimestamp();
            }
        }

        /// <summary>
        /// A missing flag counts as not authenticated.
        /// </summary>
        public override bool IsSessionAuthenticated()
        {
            if (HttpContext.Current.Session[EmsSession.authorized] != null)
                return (bool)HttpContext.Current.Session[EmsSession.authorized];
            else
                return false;
        }

        /// <summary>
        /// The session ID is also the folder name that ClearSaveFolder builds and deletes.
        /// </summary>
        public override string InitSaveFolderName()
        {
            return HttpContext.Current.Session.SessionID;
        }

        public override void LogoutSession(HttpSessionState session)
        {
            ClearSaveFolder(session);

            HardLockWrapper hardLockWrapper = GetValidHardLockWrapper(session);
            hardLockWrapper.logout();
        }

        /// <summary>
        /// Expiry is tested first, so an expired session reports Expired even when the lock is also
        /// missing.
        /// </summary>
        protected override SessionError ValidateSession()
        {
            if (IsSessionExpired())
                return SessionError.Expired;
            else if (!HardLockCheck())
                return SessionError.HardLockDisconnected;

            return SessionError.None;
        }

        // ~~~~~~~~~~~~~~~~~~ AUTHENTICATION METHODS ~~~~~~~~~~~~~~~~~

        public  object Login()
        { 

            // Returns {false, localized message} when the lock check fails; otherwise it sets the
            // flag, refreshes both timestamps so expiry counts from login, and returns {true}.
            if (!HardLockCheck())
            {
                object[] result = new object[2];
                result[0] = false;
                result[1] = GaltaRelEmsWebServerRes.HardLockNotFound;
                return result;
            }

            HttpContext.Current.Session[authorized] = true;

            SetCalculsTimestamp();
            SetContextTimestamp();

            object[] result2 = new object[1];
            result2[0] = true;
            return result2;

        }

        public string GetLicenseInfo()
        {
            HardLockWrapper hardLockWrapper = GetValidHardLockWrapper(HttpContext.Current.Session);
            // Serialized as an object with isTrial, isExpired and daysToExpiration members.
            var statusLicense = new { isTrial = hardLockWrapper.IsTrialLicense(), isExpired = hardLockWrapper.IsTrialLicenseExpired(), daysToExpiration = hardLockWrapper.GetDaysToLicenseExpiration() };
            System.Web.Script.Serialization.JavaScriptSerializer jsonParser = new System.Web.Script.Serialization.JavaScriptSerializer();
            return jsonParser.Serialize(statusLicense);
        }

        private bool HardLockCheck()
        {
            HardLockWrapper hardLockWrapper = GetValidHardLockWrapper(HttpContext.Current.Session);
            // check() returns an int that is cast to HardLockStatus; any value other than OK is
            // logged with its code and message before this returns false.
            HardLockStatus hardLockStatus = (HardLockStatus)hardLockWrapper.check();
            if (hardLockStatus != HardLockStatus.OK)
                WriteHardLockLog((int)hardLockStatus);
            return (hardLockStatus == HardLockStatus.OK);
        }

        /// <summary>
        /// Takes the session explicitly so LogoutSession can pass the session it received; creates
        /// and stores a wrapper when none exists.
        /// </summary>
        private HardLockWrapper GetValidHardLockWrapper(HttpSessionState session) 
        {
            HardLockWrapper hardLockWrapper = (HardLockWrapper)session[HASPEmsSession.hardLockWrapper];
            if (hardLockWrapper == null)
            {
                hardLockWrapper = new HardLockWrapper();
                session[HASPEmsSession.hardLockWrapper] = hardLockWrapper;
            }

            return hardLockWrapper;
        }

        private void WriteHardLockLog(int statusCode)
        {
            HardLockWrapper hardLockWrapper = GetValidHardLockWrapper(HttpContext.Current.Session);
            String log = statusCode + ": " + hardLockWrapper.getStatusMessageFromCode(statusCode) +"\n";
            WriteLog(log);
        }

        // ~~~~~~~~~~~~~~~~~~ CLIENT FILE MANAGEMENT ~~~~~~~~~~~~~~~~

        public override string OtherJavascriptFiles()
        {
            return "<script type='text/javascript' src='scripts/loginHASP.js'></script>";
        }

        public override string JavascriptBundleFile()
        {
            return "<script type='text/javascript' src='scripts/lvsimems-hasp.min.js'></script>";
        }

        public override string SignInMenuHTML()
        {
            return "";
        }

        public override string LoginDialogHTML()
        {
            return "";
        }

        
    }
}
