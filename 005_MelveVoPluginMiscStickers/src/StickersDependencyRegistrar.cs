/*
 * Registers the plugin's services with Autofac. A named data context for the sticker tables is
 * registered first. Each sticker entity repository is then bound to that named IDbContext, so its
 * queries go through the plugin context instead of the default one. Services and repositories get
 * one instance per lifetime scope, while TestDataPlugin is a single shared instance.
 */
using Autofac;
using Autofac.Core;
using Nop.Core.Configuration;
using Nop.Core.Data;
using Nop.Core.Infrastructure;
using Nop.Core.Infrastructure.DependencyManagement;
using MelveVo.Plugin.Misc.Stickers.Areas.Admin.Factories;
using Nop.Data;
using MelveVo.Plugin.Misc.Stickers.Data;
using MelveVo.Plugin.Misc.Stickers.Domain;
using MelveVo.Plugin.Misc.Stickers.Services;
using Nop.Web.Framework.Infrastructure.Extensions;
using MelveVo.Plugin.Misc.Stickers.Logger;

namespace MelveVo.Plugin.Misc.Stickers
{
    public class StickersDependencyRegistrar : IDependencyRegistrar
    {
        /// <summary>
        /// Name under which the plugin data context is registered; the repository registrations
        /// below look it up by this exact string, so the two uses must match.
        /// </summary>
        private const string STICKERS_CONTEXT_NAME = "nop_object_context_melvevo_stickers";

        public void Register(ContainerBuilder builder, ITypeFinder typeFinder, NopConfig config)
        {
            builder.RegisterPluginDataContext<StickersObjectContext>(STICKERS_CONTEXT_NAME);
            builder.RegisterType<StickerModelFactory>().As<IStickerModelFactory>().InstancePerLifetimeScope();
            builder.RegisterType<StickerService>().As<IStickerService>().InstancePerLifetimeScope();

            // ResolvedParameter.ForNamed supplies the named context as the repository's IDbContext
            // constructor argument; without it the repository would receive the default context.
            builder.RegisterType<EfRepository<StickerRecord>>().As<Nop.Core.Data.IRepository<StickerRecord>>()
                .WithParameter(ResolvedParameter.ForNamed<IDbContext>(STICKERS_CONTEXT_NAME))
                .InstancePerLifetimeScope();

            builder.RegisterType<EfRepository<StickerProduct>>().As<Nop.Core.Data.IRepository<StickerProduct>>()
                .WithParameter(ResolvedParameter.ForNamed<IDbContext>(STICKERS_CONTEXT_NAME))
                .InstancePerLifetimeScope();

            builder.RegisterType<EfRepository<StickerCategory>>().As<Nop.Core.Data.IRepository<StickerCategory>>()
                .WithParameter(ResolvedParameter.ForNamed<IDbContext>(STICKERS_CONTEXT_NAME))
                .InstancePerLifetimeScope();

            builder.RegisterType<EfRepository<StickerManufacturer>>().As<Nop.Core.Data.IRepository<StickerManufacturer>>()
                .WithParameter(ResolvedParameter.ForNamed<IDbContext>(STICKERS_CONTEXT_NAME))
                .InstancePerLifetimeScope();

            builder.RegisterType<EfRepository<StickerCondition>>().As<Nop.Core.Data.IRepository<StickerCondition>>()
                .WithParameter(ResolvedParameter.ForNamed<IDbContext>(STICKERS_CONTEXT_NAME))
                .InstancePerLifetimeScope();

            builder.RegisterType<TestDataPlugin>().As<TestDataPlugin>().SingleInstance();

        }

        /// <summary>
        /// Position of this registrar relative to other registrars; here it is 10.
        /// </summary>
        public int Order
        {
            get { return 10; }
        }
    }
}
