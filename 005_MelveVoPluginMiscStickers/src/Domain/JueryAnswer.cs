/*
 * A plain id and name pair with no behaviour of its own.
 */
namespace MelveVo.Plugin.Misc.Stickers.Domain
{
    public class JueryAnswer
    {
        public int id { get; set; }

        public string name { get; set; }
    }
}
