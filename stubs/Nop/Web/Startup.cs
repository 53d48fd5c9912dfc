// Host stand-in: the host's start — container, MVC, database, first-start install of the plugins, routes.
using System.Reflection;
using Autofac;
using Autofac.Extensions.DependencyInjection;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Hosting;
using Nop.Core;
using Nop.Core.Configuration;
using Nop.Core.Infrastructure;
using Nop.Core.Infrastructure.DependencyManagement;
using Nop.Core.Infrastructure.Mapper;
using Nop.Core.Caching;
using AutoMapper;
using FluentValidation;
using FluentValidation.AspNetCore;
using Nop.Services.Logging;
using Nop.Services.News;
using Nop.Services.Blogs;
using Nop.Data;
using Nop.Data.Mapping;
using Nop.Data.Migrations;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Discounts;
using Nop.Services.Events;
using Nop.Services.Localization;
using Nop.Services.Media;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.Plugins;
using Nop.Services.Security;
using Nop.Services.Seo;
using Nop.Services.Stores;
using Nop.Web.Framework.Mvc.ModelBinding;
using Nop.Web.Framework.Themes;

namespace Nop.Web.Framework.Infrastructure.Extensions
{
    public static class NopHostExtensions
    {
        private static ITypeFinder _typeFinder;
        private static List<INopStartup> _startups;

        /// <summary>Reads the plugins, then sets up the container, MVC and the parts' own services.</summary>
        public static void AddNopHost(this WebApplicationBuilder builder)
        {
            var root = builder.Environment.ContentRootPath;
            NopFileProvider.Root = root;
            var dataFile = Path.Combine(root, builder.Configuration["Nop:DataFile"] ?? "App_Data/nop.db");
            Directory.CreateDirectory(Path.GetDirectoryName(dataFile)!);
            // The database is always one SQLite file in this stub, at Nop:DataFile or
            // App_Data/nop.db under the content root, unlike nopCommerce, which reads its data
            // provider and connection string from its data settings and runs on SQL Server, MySQL
            // or PostgreSQL.
            NopDataConnection.ConnectionString = $"Data Source={dataFile}";
            // Install records are kept in a JSON file beside the database in this stub, unlike
            // nopCommerce, which keeps them in App_Data/plugins.json.
            PluginService.InstalledPluginsFile = dataFile + ".plugins.json";
            PluginService.LoadDescriptors(Path.Combine(root, "Plugins"));

            var assemblies = new List<Assembly> { typeof(BaseEntity).Assembly, Assembly.GetEntryAssembly() ?? Assembly.GetCallingAssembly() };
            assemblies.AddRange(PluginService.Descriptors.Select(d => d.Assembly));
            _typeFinder = new AppTypeFinder(assemblies.Distinct().ToList());
            foreach (var type in _typeFinder.FindClassesOfType<INameCompatibility>())
                NameCompatibilityManager.Add((INameCompatibility)Activator.CreateInstance(type));

            var services = builder.Services;
            services.AddHttpContextAccessor();
            services.AddSingleton<Nop.Web.Framework.Seo.GenericPathRouteTransformer>();
            services.AddHttpClient();
            services.AddSingleton<Microsoft.AspNetCore.Mvc.Infrastructure.IActionContextAccessor, Microsoft.AspNetCore.Mvc.Infrastructure.ActionContextAccessor>();
            var mvc = services.AddControllersWithViews(options =>
                {
                    options.ModelMetadataDetailsProviders.Add(new NopMetadataProvider());
                    options.SuppressImplicitRequiredAttributeForNonNullableReferenceTypes = true;
                })
                .AddRazorRuntimeCompilation(options => options.FileProviders.Add(new PhysicalFileProvider(root)));
            foreach (var descriptor in PluginService.Descriptors)
                mvc.AddApplicationPart(descriptor.Assembly);
            services.AddFluentValidationAutoValidation();

            AutoMapperConfiguration.Init(new MapperConfiguration(config =>
            {
                foreach (var profile in _typeFinder.FindClassesOfType<IOrderedMapperProfile>()
                             .Select(t => (IOrderedMapperProfile)Activator.CreateInstance(t)).OrderBy(p => p.Order))
                    config.AddProfile((Profile)profile);
            }));

            _startups = _typeFinder.FindClassesOfType<INopStartup>().Select(t => (INopStartup)Activator.CreateInstance(t))
                .OrderBy(s => s.Order).ToList();
            foreach (var startup in _startups)
                startup.ConfigureServices(services, builder.Configuration);

            builder.Host.UseServiceProviderFactory(new AutofacServiceProviderFactory());
            builder.Host.ConfigureContainer<ContainerBuilder>(container => Register(container, new NopConfig()));
        }

        private static void Register(ContainerBuilder builder, NopConfig config)
        {
            builder.RegisterInstance(_typeFinder).As<ITypeFinder>().SingleInstance();
            builder.RegisterType<NopFileProvider>().As<INopFileProvider>().SingleInstance();
            builder.RegisterType<NopDataConnection>().AsSelf().InstancePerLifetimeScope();
            builder.RegisterGeneric(typeof(EntityRepository<>)).As(typeof(IRepository<>)).As(typeof(Nop.Core.Data.IRepository<>)).InstancePerLifetimeScope();
            builder.RegisterType<EventPublisher>().As<IEventPublisher>().SingleInstance();
            builder.RegisterType<PluginService>().As<IPluginService>().SingleInstance();
            builder.RegisterType<ThemeContext>().As<IThemeContext>().SingleInstance();
            builder.RegisterType<MemoryCacheManager>().As<IStaticCacheManager>().SingleInstance();
            builder.RegisterType<MemoryLocker>().As<ILocker>().SingleInstance();
            builder.RegisterType<MigrationManager>().As<IMigrationManager>().SingleInstance();
            builder.RegisterGeneric(typeof(Nop.Services.Attributes.AttributeService<,>)).As(typeof(Nop.Services.Attributes.IAttributeService<,>)).InstancePerLifetimeScope();
            builder.RegisterGeneric(typeof(Nop.Services.Attributes.AttributeParser<,>)).As(typeof(Nop.Services.Attributes.IAttributeParser<,>)).InstancePerLifetimeScope();
            // SQLite is registered as the only data provider in this stub, unlike nopCommerce,
            // which registers the provider its data settings name.
            builder.RegisterType<SqLiteNopDataProvider>().As<INopDataProvider>().As<IDataProvider>().SingleInstance();
            foreach (var (service, implementation) in new[]
                     {
                         (typeof(IWorkContext), typeof(WebWorkContext)), (typeof(IStoreContext), typeof(WebStoreContext)),
                         (typeof(IWebHelper), typeof(WebHelper)), (typeof(ISettingService), typeof(SettingService)),
                         (typeof(ILanguageService), typeof(LanguageService)), (typeof(ILocalizationService), typeof(LocalizationService)),
                         (typeof(IGenericAttributeService), typeof(GenericAttributeService)), (typeof(IStoreService), typeof(StoreService)),
                         (typeof(ICustomerService), typeof(CustomerService)), (typeof(IPermissionService), typeof(PermissionService)),
                         (typeof(INotificationService), typeof(NotificationService)), (typeof(IProductService), typeof(ProductService)),
                         (typeof(IPriceFormatter), typeof(PriceFormatter)), (typeof(IOrderService), typeof(OrderService)),
                         (typeof(IRewardPointService), typeof(RewardPointService)), (typeof(IDiscountService), typeof(DiscountService)),
                         (typeof(ICurrencyService), typeof(CurrencyService)), (typeof(IPictureService), typeof(PictureService)),
                         (typeof(IUrlRecordService), typeof(UrlRecordService)), (typeof(IStoreMappingService), typeof(StoreMappingService)),
                         (typeof(ICategoryService), typeof(CategoryService)), (typeof(IManufacturerService), typeof(ManufacturerService)),
                         (typeof(INewsService), typeof(NewsService)), (typeof(IBlogService), typeof(BlogService)),
                         (typeof(ICustomerActivityService), typeof(CustomerActivityService)), (typeof(ILogger), typeof(DefaultLogger)),
                         (typeof(IDbContext), typeof(NopObjectContext)), (typeof(IProductAttributeService), typeof(ProductAttributeService)),
                         (typeof(ICacheManager), typeof(PerRequestCacheManager)), (typeof(ISitemapGenerator), typeof(SitemapGenerator)),
                         (typeof(Nop.Web.Factories.IProductModelFactory), typeof(Nop.Web.Factories.ProductModelFactory)),
                         (typeof(Nop.Web.Factories.ICommonModelFactory), typeof(Nop.Web.Factories.CommonModelFactory)),
                         (typeof(Nop.Services.Topics.ITopicService), typeof(Nop.Services.Topics.TopicService)),
                         (typeof(Nop.Services.Topics.ITopicTemplateService), typeof(Nop.Services.Topics.TopicTemplateService)),
                         (typeof(IWorkflowMessageService), typeof(WorkflowMessageService)), (typeof(IMessageTemplateService), typeof(MessageTemplateService)),
                         (typeof(ISpecificationAttributeService), typeof(SpecificationAttributeService)),
                         (typeof(Nop.Services.Vendors.IVendorService), typeof(Nop.Services.Vendors.VendorService)),
                         (typeof(Nop.Services.Helpers.IDateTimeHelper), typeof(Nop.Services.Helpers.DateTimeHelper)),
                         (typeof(IPriceCalculationService), typeof(PriceCalculationService)), (typeof(Nop.Services.Tax.ITaxService), typeof(Nop.Services.Tax.TaxService)),
                         (typeof(IShoppingCartService), typeof(ShoppingCartService)), (typeof(IAclService), typeof(AclService)),
                         (typeof(IEmailAccountService), typeof(EmailAccountService)), (typeof(IQueuedEmailService), typeof(QueuedEmailService)),
                         (typeof(IDownloadService), typeof(DownloadService)), (typeof(ICountryService), typeof(CountryService)),
                         (typeof(IStateProvinceService), typeof(StateProvinceService)),
                         (typeof(Nop.Services.Html.IHtmlFormatter), typeof(Nop.Services.Html.HtmlFormatter)),
                         (typeof(Nop.Web.Framework.Factories.ILocalizedModelFactory), typeof(Nop.Web.Framework.Factories.LocalizedModelFactory)),
                         (typeof(Nop.Web.Framework.Factories.IAclSupportedModelFactory), typeof(Nop.Web.Framework.Factories.AclSupportedModelFactory)),
                         (typeof(Nop.Web.Framework.Factories.IStoreMappingSupportedModelFactory), typeof(Nop.Web.Framework.Factories.StoreMappingSupportedModelFactory)),
                         (typeof(Nop.Web.Areas.Admin.Factories.IBaseAdminModelFactory), typeof(Nop.Web.Areas.Admin.Factories.BaseAdminModelFactory)),
                         (typeof(Nop.Web.Factories.ICustomerModelFactory), typeof(Nop.Web.Factories.CustomerModelFactory)),
                         (typeof(Nop.Core.Plugins.IPluginFinder), typeof(Nop.Core.Plugins.PluginFinder)),
                         (typeof(ILocalizedEntityService), typeof(LocalizedEntityService)),
                         (typeof(Nop.Web.Areas.Admin.Factories.ICategoryModelFactory), typeof(Nop.Web.Areas.Admin.Factories.CategoryModelFactory)),
                         (typeof(Nop.Web.Factories.ICatalogModelFactory), typeof(Nop.Web.Factories.CatalogModelFactory)),
                         (typeof(Nop.Services.Common.IAddressService), typeof(Nop.Services.Common.AddressService)),
                         (typeof(Nop.Services.Gdpr.IGdprService), typeof(Nop.Services.Gdpr.GdprService)),
                         (typeof(Nop.Services.ScheduleTasks.IScheduleTaskService), typeof(Nop.Services.ScheduleTasks.ScheduleTaskService)),
                         (typeof(IOrderTotalCalculationService), typeof(OrderTotalCalculationService)),
                         (typeof(IProductAttributeParser), typeof(ProductAttributeParser)), (typeof(IProductAttributeFormatter), typeof(ProductAttributeFormatter)),
                         (typeof(ITokenizer), typeof(Tokenizer)), (typeof(IMessageTokenProvider), typeof(MessageTokenProvider)),
                         (typeof(INewsLetterSubscriptionService), typeof(NewsLetterSubscriptionService))
                     })
                builder.RegisterType(implementation).As(service).InstancePerLifetimeScope();

            foreach (var type in _typeFinder.FindClassesOfType<ISettings>())
                builder.Register(c => c.Resolve<ISettingService>().LoadSetting(type, c.Resolve<IStoreContext>().CurrentStore.Id))
                    .As(type).InstancePerLifetimeScope();

            foreach (var type in _typeFinder.FindClassesOfType(typeof(IConsumer<>)))
                builder.RegisterType(type).As(type.GetInterfaces()
                    .Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IConsumer<>)).ToArray<Type>()).InstancePerLifetimeScope();

            foreach (var type in _typeFinder.FindClassesOfType(typeof(IValidator<>)))
                builder.RegisterType(type).As(type.GetInterfaces()
                    .Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IValidator<>)).ToArray<Type>()).InstancePerLifetimeScope();

            foreach (var registrar in _typeFinder.FindClassesOfType<IDependencyRegistrar>()
                         .Select(t => (IDependencyRegistrar)Activator.CreateInstance(t)).OrderBy(r => r.Order))
                registrar.Register(builder, _typeFinder, config);
        }

        /// <summary>Builds the database, installs (first start) or updates the plugins, runs the start-up tasks, then maps the routes.</summary>
        public static void UseNopHost(this WebApplication app, Action<IEndpointRouteBuilder> mapHostRoutes)
        {
            EngineContext.Current.Root = app.Services;
            EngineContext.Current.RunInScopeAsync(async provider =>
            {
                MigrationRunner.MigrateUp(typeof(BaseEntity).Assembly, provider);
                var request = app.Urls.FirstOrDefault() ?? app.Configuration["urls"]?.Split(';')[0] ?? "http://localhost:5000";
                await Nop.Services.Installation.InstallationService.InstallDataAsync(request.TrimEnd('/') + "/");
            }).GetAwaiter().GetResult();

            // This stub installs every plugin it finds that has no record on the next start
            // without being asked, unlike nopCommerce, which installs a plugin only after an admin
            // marks it for install and the application restarts.
            var installed = PluginService.LoadInstalled();
            // a plugin never recorded is installed; one recorded as uninstalled stays so
            foreach (var descriptor in PluginService.Descriptors.Where(d => !installed.TryGetValue(d.SystemName, out var version) || version != null))
                EngineContext.Current.RunInScopeAsync(provider => descriptor.Installed
                    ? UpdatePluginAsync(descriptor, installed[descriptor.SystemName], provider)
                    : InstallPluginAsync(descriptor, provider)).GetAwaiter().GetResult();

            EngineContext.Current.RunInScopeAsync(async _ =>
            {
                foreach (var task in _typeFinder.FindClassesOfType<IStartupTask>()
                             .Select(t => (IStartupTask)EngineContext.Current.Resolve(t)).OrderBy(t => t.Order))
                    await task.ExecuteAsync();
            }).GetAwaiter().GetResult();

            app.UseStaticFiles(new StaticFileOptions
            {
                FileProvider = new PhysicalFileProvider(Path.Combine(app.Environment.ContentRootPath, "Plugins")),
                RequestPath = "/Plugins"
            });
            app.UseRouting();
            foreach (var startup in _startups)
                startup.Configure(app);
            mapHostRoutes(app);
            var routeProviders = _typeFinder.FindClassesOfType<Nop.Web.Framework.Mvc.Routing.IRouteProvider>()
                .Select(t => (Nop.Web.Framework.Mvc.Routing.IRouteProvider)Activator.CreateInstance(t)).OrderByDescending(p => p.Priority).ToList();
            foreach (var routeProvider in routeProviders.Where(p => p.Priority >= 0))
                routeProvider.RegisterRoutes(app);
            app.MapControllerRoute("areaRoute", "{area:exists}/{controller=Home}/{action=Index}/{id?}");
            app.MapControllerRoute("default", "{controller=Home}/{action=Index}/{id?}");
            // a negative priority asks to come after the host's own routes
            foreach (var routeProvider in routeProviders.Where(p => p.Priority < 0))
                routeProvider.RegisterRoutes(app);
        }

        /// <summary>Installs a plugin: its migrations, then its own install.</summary>
        public static async Task InstallPluginAsync(PluginDescriptor descriptor, IServiceProvider provider)
        {
            MigrationRunner.MigrateUp(descriptor.Assembly, provider);
            await descriptor.Instance<IPlugin>().InstallAsync();
            PluginService.SaveInstalled(descriptor, true);
            EngineContext.Current.Resolve<IStaticCacheManager>().Clear();
        }

        public static async Task UninstallPluginAsync(PluginDescriptor descriptor)
        {
            await descriptor.Instance<IPlugin>().UninstallAsync();
            MigrationRunner.MigrateDown(descriptor.Assembly);
            PluginService.SaveInstalled(descriptor, false);
            EngineContext.Current.Resolve<IStaticCacheManager>().Clear();
        }

        /// <summary>An installed plugin's update path: pending migrations, then its update when its version changed.</summary>
        private static async Task UpdatePluginAsync(PluginDescriptor descriptor, string installedVersion, IServiceProvider provider)
        {
            MigrationRunner.MigrateUp(descriptor.Assembly, provider);
            if (installedVersion == descriptor.Version)
                return;
            await descriptor.Instance<IPlugin>().UpdateAsync(installedVersion, descriptor.Version);
            PluginService.SaveInstalled(descriptor, true);
        }
    }
}
