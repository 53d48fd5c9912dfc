/*
 * Registers the plugin's services, model factories, attribute parser and formatter, data provider
 * and model validators with the dependency injection container at application startup. Services
 * and factories are scoped, so one instance is shared within a request scope, while validators are
 * transient and created anew on each resolve. Configure adds nothing to the request pipeline.
 */
using MelveVo.Plugin.Misc.CustomerRequests.Areas.Admin.Models;
using MelveVo.Plugin.Misc.CustomerRequests.Areas.Admin.Validators;
using MelveVo.Plugin.Misc.CustomerRequests.Factories;
using MelveVo.Plugin.Misc.CustomerRequests.Factories.Areas.Admin.Models;
using MelveVo.Plugin.Misc.CustomerRequests.Services;
using FluentValidation;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Infrastructure;

namespace MelveVo.Plugin.Misc.CustomerRequests.Infrastructure
{
    /// <summary>
    /// Represents object for the configuring services on application startup
    /// </summary>
    public class NopStartup : INopStartup
    {

        public void ConfigureServices(IServiceCollection services, IConfiguration configuration)
        {
            //factories
            services.AddScoped<ICustomerRequestService, CustomerRequestService>();
            services.AddScoped<ICustomerRequestProcessingService, CustomerRequestProcessingService>();
            services.AddScoped<IRequestTypeModelFactory, RequestTypeModelFactory>();
            services.AddScoped<ICustomerRequestAdminModelFactory, CustomerRequestAdminModelFactory>();
            services.AddScoped<ICustomerRequestPublicModelFactory, CustomerRequestPublicModelFactory>();
            services.AddScoped<IRequestTypeAttributeParser, RequestTypeAttributeParser>();
            services.AddScoped<IRequestTypeAttributeFormatter, RequestTypeAttributeFormatter>();
            // Registered as its concrete type with no interface, so consumers must ask for
            // CustomerRequestsDataProvider itself.
            services.AddScoped<Data.CustomerRequestsDataProvider>();

            //validators
            services.AddTransient<IValidator<RequestTypeModel>, RequestTypeValidator>();
            services.AddTransient<IValidator<RequestTypeAttributeModel>, RequestTypeAttributeValidator>();
            services.AddTransient<IValidator<RequestTypeAttributeValueModel>, RequestTypeAttributeValueValidator>();

        }

        public void Configure(IApplicationBuilder application)
        {
        }

        /// <summary>
        /// nopCommerce runs startup classes in ascending Order, so this one configures after those
        /// with lower values.
        /// </summary>
        public int Order => 11;
    }
}
