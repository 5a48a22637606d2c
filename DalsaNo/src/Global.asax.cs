using System;
using System.Web;

namespace DalsaNo
{
    public class Global : HttpApplication
    {
        /// <summary>
        /// One session object serves the whole application; each user's state lives in their
        /// ASP.NET session.
        /// </summary>
        public static HASPEmsSession EmsSession = new HASPEmsSession();

        /// <summary>
        /// The application's root folder, with a trailing separator. Unlike Metering.ServerPath it
        /// needs no current request, so it also serves the session-end handler.
        /// </summary>
        public static string ServerPath { get { return HttpRuntime.AppDomainAppPath; } }

        protected void Session_Start(object sender, EventArgs e)
        {
            EmsSession.InitSession();
            EmsSession.SetSessionTimeout();
            EmsSession.SetSaveFolderName(EmsSession.InitSaveFolderName());
        }

        protected void Session_End(object sender, EventArgs e)
        {
            EmsSession.LogoutSession(Session);
        }
    }
}
