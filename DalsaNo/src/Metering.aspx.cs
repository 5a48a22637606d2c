/*
 * Page with an empty load handler whose static helpers give the site root path and the metering
 * script tag.
 */
using System;
using System.Web;

namespace DalsaNo
{
    public class Metering : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Reads HttpContext.Current, so it only works during a request.
        /// </summary>
        public static string ServerPath { get { return HttpContext.Current.Server.MapPath("~"); } }

        public static string AddScripts()
        {
            string scripts =
                "<script type='text/javascript' src='scripts/metering/metering.min.js'></script>";
            return scripts;
        }
    }
}
