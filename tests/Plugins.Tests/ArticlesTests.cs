using MelveVo.Plugin.Misc.Articles.Domain;
using MelveVo.Plugin.Misc.Articles.Services;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Messages;

namespace Plugins.Tests
{
    /// <summary>Part 006: articles, groups, templates, comments and the settings.</summary>
    public class ArticlesTests : IDisposable
    {
        private readonly ShopHost _host = new();

        public void Dispose() => _host.Dispose();

        private T Service<T>() where T : notnull => _host.Use(s => s.GetRequiredService<T>());

        private List<TEntity> Rows<TEntity>() where TEntity : Nop.Core.BaseEntity =>
            _host.Use(s => s.GetRequiredService<Nop.Core.Data.IRepository<TEntity>>().Table.ToList());

        [Fact]
        public async Task InstallCreatesTablesSettingsResourcesTemplatesAndUninstallDropsThem()
        {
            Assert.Equal("302", _host.Setting("articlessettings.version"));
            Assert.Contains("MelveVo-Articles", _host.Setting("widgetsettings.activewidgetsystemnames"));
            Assert.Contains(_host.All<LocaleStringResource>(), r => r.ResourceName == "Plugins.Misc.Articles.Menu.Articles");
            Assert.Equal("ArticlePage", Assert.Single(Rows<ArticleTemplate>()).ViewPath);
            Assert.Single(Rows<MessageTemplate>(), t => t.Name == "Articles.ArticleCommentStoreOwnerNotification");

            await _host.PostAsync("/Admin/Plugin/Uninstall", new Dictionary<string, string> { ["systemName"] = "MelveVo-Articles" });

            Assert.Null(_host.Setting("articlessettings.version"));
            Assert.DoesNotContain("MelveVo-Articles", _host.Setting("widgetsettings.activewidgetsystemnames") ?? "");
            Assert.Empty(Rows<MessageTemplate>().Where(t => t.Name == "Articles.ArticleCommentStoreOwnerNotification"));
            Assert.ThrowsAny<Exception>(() => Rows<Article>());
        }
    }
}
