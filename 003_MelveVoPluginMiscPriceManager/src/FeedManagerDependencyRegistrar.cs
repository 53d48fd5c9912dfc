/*
 * Registers the plugin's services with the Autofac container at startup. PriceManagerService gets
 * one instance per lifetime scope, while TestDataPlugin and AsyncRunner each get a single instance
 * shared by the whole container.
 */
using Autofac;
using Autofac.Core;
using MelveVo.Plugin.Misc.PriceManager.Logger;
using MelveVo.Plugin.Misc.PriceManager.Service;
using Nop.Core.Configuration;
using Nop.Core.Infrastructure;
using Nop.Core.Infrastructure.DependencyManagement;
using Nop.Services.Common;

namespace MelveVo.Plugin.Misc.PriceManager
{
    public class FeedManagerDependencyRegistrar : IDependencyRegistrar
    {
        public void Register(ContainerBuilder builder, ITypeFinder typeFinder, NopConfig config)
        {
            builder.RegisterType<PriceManagerService>().As<IPriceManagerService>().InstancePerLifetimeScope();
            builder.RegisterType<TestDataPlugin>().As<TestDataPlugin>().SingleInstance();
			builder.RegisterType<AsyncRunner>().As<IAsyncRunner>().SingleInstance();
        }
        /// <summary>
        /// nopCommerce runs registrars in ascending order of this value, so a registrar with a
        /// higher value can re-register and override these services.
        /// </summary>
        public int Order
        {
            get { return 10; }
        }
    }
}
