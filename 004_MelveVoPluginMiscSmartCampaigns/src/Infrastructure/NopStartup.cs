/*
 * Registers the plugin's validators, model factory, services, data provider and two further types
 * with the dependency injection container during application startup. Validators and the data
 * provider are transient, so each resolve gets a new instance, while the factory and services are
 * scoped to one request. Configure adds no middleware.
 */
using FluentValidation;
using MelveVo.Plugin.Misc.SmartCampaigns.Data;
using MelveVo.Plugin.Misc.SmartCampaigns.Factories;
using MelveVo.Plugin.Misc.SmartCampaigns.Logger;
using MelveVo.Plugin.Misc.SmartCampaigns.Models;
using MelveVo.Plugin.Misc.SmartCampaigns.Services;
using MelveVo.Plugin.Misc.SmartCampaigns.Validators;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Infrastructure;

namespace MelveVo.Plugin.Misc.SmartCampaigns.Infrastructure
{
    public class NopStartup : INopStartup
    {
        /// <summary>
        /// Startup classes run in ascending Order, so this large value places these registrations
        /// after those with smaller values. For a single resolve the last registration of a service
        /// type wins.
        /// </summary>
        public int Order => 100011;

        public void ConfigureServices(IServiceCollection services, IConfiguration configuration)
        {
            services.AddTransient<IValidator<SmartCampaignModel>, SmartCampaignValidator>();
            services.AddTransient<IValidator<UnsubscriberModel>, UnsubscriberValidator>();
            services.AddTransient<IValidator<EmailRedirectModel>, EmailRedirectValidator>();

            services.AddScoped<ISmartCampaignModelFactory, SmartCampaignModelFactory>();

            services.AddScoped<ISmartCampaignService, SmartCampaignService>();
            services.AddScoped<ISmartCampaignUnsubscriberService, SmartCampaignUnsubscriberService>();
            services.AddScoped<ISmartCampaignEmailRedirectService, SmartCampaignEmailRedirectService>();
            services.AddScoped<ISmartCampaignProcessingService, SmartCampaignProcessingService>();

            services.AddScoped<IViewRenderService, ViewRenderService>();

            //data layer
            services.AddTransient<SmartCampaignDataProvider, SmartCampaignDataProvider>();

            // Register Data Service
            services.AddScoped<TestDataPlugin>();
            // A factory is used so the constructor flag comes from settings. When
            // SmartCampaignSettings cannot be resolved, GetService returns null and the flag falls
            // back to false.
            services.AddScoped<AllaVex>(sp =>
            {
                var settings = sp.GetService<SmartCampaignSettings>();
                return new AllaVex(settings?.showDebugInfo ?? false);
            });

        }

        public void Configure(IApplicationBuilder application)
        {
        }
    }
}
