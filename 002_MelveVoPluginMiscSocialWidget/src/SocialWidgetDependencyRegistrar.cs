using Autofac;
using Autofac.Core;
using MelveVo.Plugin.Misc.SocialWidget.Data;
using MelveVo.Plugin.Misc.SocialWidget.Domain;
using MelveVo.Plugin.Misc.SocialWidget.Logger;
using MelveVo.Plugin.Misc.SocialWidget.Services;
using Nop.Core.Configuration;
using Nop.Core.Data;
using Nop.Core.Infrastructure;
using Nop.Core.Infrastructure.DependencyManagement;
using Nop.Data;
using Nop.Web.Framework.Infrastructure.Extensions;

namespace MelveVo.Plugin.Misc.SocialWidget
{
    /// <summary>
    /// Dependency registrar
    /// </summary>
    public class SocialWidgetDependencyRegistrar : IDependencyRegistrar
    {
        /// <summary>The name of the context key for this plugin.</summary>
        private const string CONTEXT_KEY = "nop_object_context_melvevo_socialwidgets";

        /// <summary>
        /// Register services and interfaces
        /// </summary>
        /// <param name="builder">Container builder</param>
        /// <param name="typeFinder">Type finder</param>
        /// <param name="config">Config</param>
        public void Register(ContainerBuilder builder, ITypeFinder typeFinder, NopConfig config)
        {
            //data layer
            builder.RegisterPluginDataContext<SocialWidgetObjectContext>(CONTEXT_KEY);

            //services
            builder.RegisterType<SocialWidgetService>().As<ISocialWidgetService>().InstancePerLifetimeScope();

            //repositories instead generic
            builder.RegisterType<EfRepository<SocialWidgetRec>>().As<Nop.Core.Data.IRepository<SocialWidgetRec>>().WithParameter(ResolvedParameter.ForNamed<IDbContext>(CONTEXT_KEY)).InstancePerLifetimeScope();
            
            builder.RegisterType<TestDataPlugin>().As<TestDataPlugin>().SingleInstance();
        }

        public int Order
        {
            //register it after infrastructure services
            get { return 10; }
        }
    }
}
