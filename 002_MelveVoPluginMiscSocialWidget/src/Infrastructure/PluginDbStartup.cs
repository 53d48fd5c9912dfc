/*
 * Registers the social widget's database context with the container at order 11, configured
 * through the host's SQL Server lazy-loading extension. No middleware is added.
 */
using MelveVo.Plugin.Misc.SocialWidget.Data;
using Microsoft.AspNetCore.Builder;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Infrastructure;
using Nop.Web.Framework.Infrastructure.Extensions;

namespace MelveVo.Plugin.Misc.SocialWidget.Infrastructure
{
    public class PluginDbStartup : INopStartup
    {
        public void ConfigureServices(IServiceCollection services, IConfiguration configuration)
        {
            // AddDbContext gives the context a scoped lifetime by default, so each request gets
            // its own instance.
            services.AddDbContext<SocialWidgetObjectContext>(optionsBuilder =>
            {
                optionsBuilder.UseSqlServerWithLazyLoading(services);
            });
        }

        public void Configure(IApplicationBuilder application)
        {
        }

        public int Order => 11;
    }
}
