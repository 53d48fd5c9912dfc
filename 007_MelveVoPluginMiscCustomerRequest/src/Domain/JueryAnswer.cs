namespace MelveVo.Plugin.Misc.CustomerRequests.Domain
{
    public class JueryAnswer
    {
        /// <summary>
        /// Gets or sets the value
        /// </summary>
        public int id { get; set; }

        /// <summary>
        /// Gets or sets the value
        /// </summary>
        public string name { get; set; }
    }
}
