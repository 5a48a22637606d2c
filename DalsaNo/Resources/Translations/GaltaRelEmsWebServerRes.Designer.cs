using System.Globalization;
using System.Resources;

namespace DalsaNo.Resources.Translations
{
    /// <summary>
    /// Strongly typed access to GaltaRelEmsWebServerRes.resx, looked up in the current UI culture.
    /// </summary>
    public class GaltaRelEmsWebServerRes
    {
        private static ResourceManager resourceManager = new ResourceManager("DalsaNo.Resources.Translations.GaltaRelEmsWebServerRes", typeof(GaltaRelEmsWebServerRes).Assembly);

        public static CultureInfo Culture { get; set; }

        public static string DAIFileCorrupted { get { return resourceManager.GetString("DAIFileCorrupted", Culture); } }
        public static string HardLockDisconnected { get { return resourceManager.GetString("HardLockDisconnected", Culture); } }
        public static string HardLockNotFound { get { return resourceManager.GetString("HardLockNotFound", Culture); } }
        public static string NotAuthenticated { get { return resourceManager.GetString("NotAuthenticated", Culture); } }
        public static string SessionExpired { get { return resourceManager.GetString("SessionExpired", Culture); } }
    }
}
