/*
 * Registers the plugin's components with Autofac when the application starts. The plugin's own
 * data context is registered under a name. Each EfRepository for a plugin entity is then given
 * that named context through ResolvedParameter, so these repositories work through the plugin's
 * context and not the platform's default one. All registrations are per lifetime scope except one,
 * which is a single shared instance.
 */
namespace MelveVo.Plugin.Misc.Articles
{
	using Autofac;
	using Autofac.Core;
	using MelveVo.Plugin.Misc.Articles.Core;
	using MelveVo.Plugin.Misc.Articles.Data;
	using MelveVo.Plugin.Misc.Articles.Domain;
	using MelveVo.Plugin.Misc.Articles.Factories;
	using Nop.Core.Configuration;
	using Nop.Core.Data;
	using Nop.Core.Infrastructure;
	using Nop.Core.Infrastructure.DependencyManagement;
	using MelveVo.Plugin.Misc.Articles.Logger;
	using Nop.Data;
	using Nop.Services.Seo;
	using Nop.Web.Framework.Infrastructure.Extensions;
	using Areas.Admin.Factories;
	using Seo;
	using MelveVo.Plugin.Misc.Articles.Services;

	public class ArticlesDependencyRegistrar : IDependencyRegistrar
	{
		/// <summary>
		/// The data context registration and every repository registration below use this name, so
		/// it must stay identical in all of them or the repositories cannot resolve their
		/// IDbContext.
		/// </summary>
		private const string CONTEXT_NAME = "nop_object_context_melvevo_articles";

		public void Register(ContainerBuilder builder, ITypeFinder typeFinder, NopConfig config)
		{
			//data context
			builder.RegisterPluginDataContext<ArticleObjectContext>(CONTEXT_NAME);

			//factories
			builder.RegisterType<ArticleModelFactory>().As<IArticleModelFactory>().InstancePerLifetimeScope();
			builder.RegisterType<ArticleTemplateFactory>().As<IArticleTemplateFactory>().InstancePerLifetimeScope();

			//services
			builder.RegisterType<ArticleService>().As<IArticleService>().InstancePerLifetimeScope();
			builder.RegisterType<ArticleTemplateService>().As<IArticleTemplateService>().InstancePerLifetimeScope();

			// ForNamed picks the IDbContext registered under CONTEXT_NAME for the constructor
			// parameter, in place of any unnamed IDbContext. The other entity repositories repeat
			// this same pattern.
			builder.RegisterType<EfRepository<Article>>().As<Nop.Core.Data.IRepository<Article>>()
			.WithParameter(ResolvedParameter.ForNamed<IDbContext>(CONTEXT_NAME))
			.InstancePerLifetimeScope();

			builder.RegisterType<EfRepository<ArticleProduct>>().As<Nop.Core.Data.IRepository<ArticleProduct>>()
			.WithParameter(ResolvedParameter.ForNamed<IDbContext>(CONTEXT_NAME))
			.InstancePerLifetimeScope();

			builder.RegisterType<EfRepository<ArticleGroup>>().As<Nop.Core.Data.IRepository<ArticleGroup>>()
			.WithParameter(ResolvedParameter.ForNamed<IDbContext>(CONTEXT_NAME))
			.InstancePerLifetimeScope();

			builder.RegisterType<EfRepository<ArticleCategory>>().As<Nop.Core.Data.IRepository<ArticleCategory>>()
			.WithParameter(ResolvedParameter.ForNamed<IDbContext>(CONTEXT_NAME))
			.InstancePerLifetimeScope();

			builder.RegisterType<EfRepository<ArticleManufacturer>>().As<Nop.Core.Data.IRepository<ArticleManufacturer>>()
			.WithParameter(ResolvedParameter.ForNamed<IDbContext>(CONTEXT_NAME))
			.InstancePerLifetimeScope();

			builder.RegisterType<EfRepository<ArticleToGroup>>().As<Nop.Core.Data.IRepository<ArticleToGroup>>()
			.WithParameter(ResolvedParameter.ForNamed<IDbContext>(CONTEXT_NAME))
			.InstancePerLifetimeScope();

			builder.RegisterType<EfRepository<ArticleComment>>().As<Nop.Core.Data.IRepository<ArticleComment>>()
			.WithParameter(ResolvedParameter.ForNamed<IDbContext>(CONTEXT_NAME))
			.InstancePerLifetimeScope();

			//services
			builder.RegisterType<StoreMappingService2>().As<IStoreMappingService2>().InstancePerLifetimeScope();
			builder.RegisterType<AclService2>().As<IAclService2>().InstancePerLifetimeScope();
			
			builder.RegisterType<EfRepository<ArticleTemplate>>().As<Nop.Core.Data.IRepository<ArticleTemplate>>()
				.WithParameter(ResolvedParameter.ForNamed<IDbContext>(CONTEXT_NAME))
				.InstancePerLifetimeScope();

			// By default Autofac resolves the last registration of a service. This replaces the
			// ISitemapGenerator implementation only if it runs after the platform registers its
			// own.
			builder.RegisterType<ZENDATRASitemapGenerator>().As<ISitemapGenerator>().InstancePerLifetimeScope();
			// SingleInstance gives one instance for the whole container, unlike the per-scope
			// registrations above.
			builder.RegisterType<TestDataPlugin>().As<TestDataPlugin>().SingleInstance();
		}

		/// <summary>
		/// The registrar's position among the other registrars, which sets the order in which their
		/// registrations are made.
		/// </summary>
		public int Order
		{
			get { return 10; }
		}
	}
}
