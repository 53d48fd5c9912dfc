/*
 * Process-wide static fields holding an updated count, a total count and a name.
 */
namespace MelveVo.Plugin.Misc.PriceManager.Service
{
    public static class TaskReport
    {
        public static int ItemUpdated = 0;
        public static int ItemTotal = 0;
        public static string NameThread = "";
    }
}
