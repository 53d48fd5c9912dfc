/*
 * Runs the shop web app in-process for tests, each instance on its own SQLite file handed over
 * through the "Nop:DataFile" setting, with this test assembly added as an MVC application part so
 * its controllers and views are served too. Helpers resolve services from a new DI scope per call
 * to read entities, insert entities and read settings. Others send GET or POST requests that throw
 * on a non-success status and return the body. Disposal also clears SQLite connection pools,
 * closing pooled connections to the file.
 */
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core;
using Nop.Data;
using Nop.Services.Configuration;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Plugins.Tests
{
    /// <summary>The host started in-process on a fresh SQLite file.</summary>
    public class ShopHost : WebApplicationFactory<Program>
    {
        /// <summary>
        /// A new GUID in "N" format gives each host a file name not used before.
        /// </summary>
        public ShopHost() : this(Path.Combine(Path.GetTempPath(), $"shop-{Guid.NewGuid():N}.db")) { }

        /// <summary>A host on an existing file: a restart.</summary>
        public ShopHost(string dataFile) => DataFile = dataFile;

        public string DataFile { get; }

        protected override void ConfigureWebHost(IWebHostBuilder builder)
        {
            builder.UseSetting("Nop:DataFile", DataFile);
            // Views are looked up relative to the test binaries' directory.
            builder.UseContentRoot(AppContext.BaseDirectory);
            builder.ConfigureServices(services => services.AddControllersWithViews().AddApplicationPart(typeof(ShopHost).Assembly));
        }

        /// <summary>
        /// The scope is disposed when this returns, so the result must not depend on scoped
        /// services; All calls ToList for that reason.
        /// </summary>
        public T Use<T>(Func<IServiceProvider, T> action)
        {
            using var scope = Services.CreateScope();
            return action(scope.ServiceProvider);
        }

        public List<TEntity> All<TEntity>() where TEntity : BaseEntity =>
            Use(s => s.GetRequiredService<IRepository<TEntity>>().Table.ToList());

        public void Insert<TEntity>(TEntity entity) where TEntity : BaseEntity =>
            Use(s => { s.GetRequiredService<IRepository<TEntity>>().InsertAsync(entity).GetAwaiter().GetResult(); return 0; });

        public string Setting(string key, int storeId = 0) =>
            Use(s => s.GetRequiredService<ISettingService>().GetSetting(key, storeId)?.Value);

        public async Task<string> GetAsync(string url, HttpClient client = null)
        {
            // Without a client a new one is made per call; pass the same client to share its state
            // across requests.
            var response = await (client ?? CreateClient()).GetAsync(url);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsStringAsync();
        }

        public async Task<string> PostAsync(string url, IDictionary<string, string> form, HttpClient client = null)
        {
            var response = await (client ?? CreateClient()).PostAsync(url, new FormUrlEncodedContent(form));
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsStringAsync();
        }

        public static string Meta(string html, string property) =>
            System.Net.WebUtility.HtmlDecode(Regex.Match(html, $"property=\"{property}\" content=\"([^\"]*)\"").Groups[1].Value);

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        }
    }
}
