namespace MelveVo.Plugin.Misc.PriceManager.Logger
{
    /// <summary>
    /// The licence check of part 006 (Logger/TestDataPlugin.2.cs), read with this part's PluginLog
    /// </summary>
    public class TestDataPlugin : MelveVo.Plugin.Misc.Articles.Logger.TestDataPlugin
    {
    }
}
