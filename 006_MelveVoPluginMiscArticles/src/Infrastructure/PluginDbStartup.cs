/*
 * Registers the plugin's Entity Framework context and its model validators with the dependency
 * injection container at startup; Configure adds nothing to the request pipeline.
 */
using FluentValidation;
using MelveVo.Plugin.Misc.Articles.Data;
using MelveVo.Plugin.Misc.Articles.Models;
using MelveVo.Plugin.Misc.Articles.Models.Admin;
using MelveVo.Plugin.Misc.Articles.Validators;
using MelveVo.Plugin.Misc.Articles.Validators.Admin;
using Microsoft.AspNetCore.Builder;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Infrastructure;
using Nop.Web.Framework.Infrastructure.Extensions;

namespace MelveVo.Plugin.Misc.Articles.Infrastructure
{
    public class PluginDbStartup : INopStartup
    {
        public void ConfigureServices(IServiceCollection services, IConfiguration configuration)
        {
            // add object context 


            services.AddDbContext<ArticleObjectContext>(optionsBuilder =>
            {
                // The context uses SQL Server with lazy loading through the platform's extension
                // method, which is given the service collection.
                optionsBuilder.UseSqlServerWithLazyLoading(services);
            });

            //register custom validators

            services.AddTransient<IValidator<ArticleModel>, ArticleValidator>();
            // Validators are transient, so every resolution creates a new validator instance.
            services.AddTransient<IValidator<ArticleGroupModel>, ArticleGroupValidator>();
            services.AddTransient<IValidator<ArticleTemplateModel>, ArticleTemplateValidator>();

            //Public validators
            services.AddTransient<IValidator<ArticleDetailsModel>, ArticleDetailsModelValidator>();
        }

        public void Configure(IApplicationBuilder application)
        {

        }

        /// <summary>
        /// Startup classes run in ascending Order, so this one runs after any that return a lower
        /// value.
        /// </summary>
        public int Order
        {
            get { return 11; }
        }
    }
}
