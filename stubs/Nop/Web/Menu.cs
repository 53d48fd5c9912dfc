// Host stand-in: the admin menu the parts add to, written from the parts' callers.
namespace Nop.Web.Framework.Menu
{
    public class SiteMapNode
    {
        public string SystemName { get; set; }
        public string Title { get; set; }
        public string ControllerName { get; set; }
        public string ActionName { get; set; }
        public string Url { get; set; }
        public string IconClass { get; set; }
        public bool Visible { get; set; } = true;
        public Microsoft.AspNetCore.Routing.RouteValueDictionary RouteValues { get; set; } = new();
        public IList<SiteMapNode> ChildNodes { get; set; } = new List<SiteMapNode>();
    }

    /// <summary>A plugin that adds to the admin menu; a part implements whichever form it has.</summary>
    public interface IAdminMenuPlugin : Nop.Services.Plugins.IPlugin
    {
        void ManageSiteMap(SiteMapNode rootNode) => ManageSiteMapAsync(rootNode).GetAwaiter().GetResult();

        Task ManageSiteMapAsync(SiteMapNode rootNode)
        {
            ManageSiteMap(rootNode);
            return Task.CompletedTask;
        }
    }
}
