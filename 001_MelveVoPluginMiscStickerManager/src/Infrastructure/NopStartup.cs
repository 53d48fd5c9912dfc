/*
 * Registers the sticker services and the admin and public model factories in the container, with
 * order 3000. Configure adds nothing to the request pipeline.
 */
using MelveVo.Plugin.Misc.StickerManager.Factories;
using MelveVo.Plugin.Misc.StickerManager.Services;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Infrastructure;

namespace MelveVo.Plugin.Misc.StickerManager.Infrastructure
{
    /// <summary>
    /// Registers the plugin's services and factories
    /// </summary>
    public class NopStartup : INopStartup
    {
        public void ConfigureServices(IServiceCollection services, IConfiguration configuration)
        {
            // Each registration is scoped, so one instance serves a whole request and is shared by
            // everything that resolves it within that request.
            services.AddScoped<IStickerManagerService, StickerManagerService>();
            services.AddScoped<IStickerManagerProcessingService, StickerManagerProcessingService>();
            services.AddScoped<Areas.Admin.Factories.IStickerModelFactory, Areas.Admin.Factories.StickerModelFactory>();
            services.AddScoped<IStickerBlockModelFactory, StickerBlockModelFactory>();
        }

        public void Configure(IApplicationBuilder application)
        {
        }

        public int Order => 3000;
    }
}
