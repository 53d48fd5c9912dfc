namespace MelveVo.Plugin.Misc.Articles
{
    /// <summary>
    /// The settings page's view folder and trial messages
    /// </summary>
    public static class Defaults
    {
        public const string VIEWSFOLDER = "~/Plugins/MelveVo.Plugin.Misc.Articles/Views/ArticlesSettings/";
        public const string EXTENSIONFORVIEWS = ".cshtml";
        public const string RESOURCESTRIALISOVER = "Plugins.ZENDATRA.Admin.License.Expired";
        public const string RESOURCESNOTREGISTED = "Plugins.ZENDATRA.Admin.License.Fail";
    }
}
