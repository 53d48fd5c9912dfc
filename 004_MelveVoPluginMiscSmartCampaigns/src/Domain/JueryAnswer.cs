/*
 * Plain holder that pairs a string id with a string name.
 */
namespace MelveVo.Plugin.Misc.SmartCampaigns.Domain
{
    public class JueryAnswer
    {
        public string id { get; set; }
        public string name { get; set; }
    }
}
