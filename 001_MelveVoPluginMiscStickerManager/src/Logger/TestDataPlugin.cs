namespace MelveVo.Plugin.Misc.StickerManager.Logger
{
    /// <summary>
    /// The licence check of part 007 (Logger/TestDataPlugin.cs), read with this part's PluginLog
    /// </summary>
    public class TestDataPlugin : MelveVo.Plugin.Misc.CustomerRequests.Logger.TestDataPlugin
    {
        public const string INFO_LIMITED_DATA = "The unregistered version manages at most 5 stickers.";
    }
}
