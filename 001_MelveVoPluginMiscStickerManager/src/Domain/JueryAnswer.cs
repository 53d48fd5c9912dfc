/*
 * Plain holder that pairs an integer id with a name.
 */
namespace MelveVo.Plugin.Misc.StickerManager.Domain
{
    public class JueryAnswer
    {
        public int id { get; set; }

        public string name { get; set; }

    }
}
