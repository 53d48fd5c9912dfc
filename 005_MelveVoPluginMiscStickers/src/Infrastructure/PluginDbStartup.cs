/*
 * Registers the plugin's services at startup: a StickersObjectContext on SQL Server with lazy
 * loading, and a transient validator for the admin sticker model. Configure adds no middleware.
 * Order 11 sets where this startup runs among the other INopStartup implementations.
 */
namespace MelveVo.Plugin.Misc.Stickers.Infrastructure
{
    using FluentValidation;
    using MelveVo.Plugin.Misc.Stickers.Data;
    using MelveVo.Plugin.Misc.Stickers.Models.Admin;
    using MelveVo.Plugin.Misc.Stickers.Validators.Admin;
    using Microsoft.AspNetCore.Builder;
    using Microsoft.EntityFrameworkCore;
    using Microsoft.Extensions.Configuration;
    using Microsoft.Extensions.DependencyInjection;
    using Nop.Core.Infrastructure;
    using Nop.Web.Framework.Infrastructure.Extensions;

    public class PluginDbStartup : INopStartup
    {
        public void ConfigureServices(IServiceCollection services, IConfiguration configuration)
        {
            // Both the context and its options are registered as scoped, so each request scope
            // gets its own context instance.
            services.AddDbContext<StickersObjectContext>(delegate (DbContextOptionsBuilder optionsBuilder) {
                optionsBuilder.UseSqlServerWithLazyLoading(services);
            }, ServiceLifetime.Scoped, ServiceLifetime.Scoped);
            services.AddTransient<IValidator<StickerRecordModel>, StickerValidator>();
        }

        public void Configure(IApplicationBuilder application)
        {
        }

        public int Order =>
            11;
    }
}
