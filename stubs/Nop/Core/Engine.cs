// Host stand-in: the engine, its service locator and the host's file access, written from the parts' callers.
using System.Reflection;
using Autofac;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Configuration;

namespace Nop.Core.Configuration
{
    /// <summary>Marks a settings class; the host loads it per store and hands it to constructors.</summary>
    public interface ISettings { }

    /// <summary>The host's start-up configuration handed to the parts' registrars.</summary>
    public class NopConfig { }
}

namespace Nop.Core.Infrastructure
{
    public class NopEngine
    {
        /// <summary>
        /// Holds the scope that RunInScopeAsync opened for the current async flow; Provider checks
        /// it before the request's services.
        /// </summary>
        private static readonly AsyncLocal<IServiceProvider> _scope = new();

        public IServiceProvider Root { get; set; }

        /// <summary>The provider of the running request, else of the host's own work, else the root.</summary>
        public IServiceProvider Provider =>
            _scope.Value ?? Root?.GetService<IHttpContextAccessor>()?.HttpContext?.RequestServices ?? Root;

        /// <summary>Runs host work (start-up, install, tasks) in its own scope.</summary>
        public async Task RunInScopeAsync(Func<IServiceProvider, Task> action)
        {
            using var scope = Root.CreateScope();
            var previous = _scope.Value;
            _scope.Value = scope.ServiceProvider;
            try { await action(scope.ServiceProvider); }
            finally { _scope.Value = previous; }
        }

        public T Resolve<T>() where T : class => (T)Resolve(typeof(T));

        public object Resolve(Type type)
        {
            var provider = Provider;
            var service = provider.GetService(type);
            // nopCommerce's Resolve returns null for an unregistered type. Here, a concrete class
            // missing from the container is built from the provider's services instead.
            if (service != null || type.IsInterface || type.IsAbstract)
                return service;
            return ActivatorUtilities.CreateInstance(provider, type);
        }
    }

    public static class EngineContext
    {
        public static NopEngine Current { get; } = new();
    }

    public interface ITypeFinder
    {
        IEnumerable<Type> FindClassesOfType<T>(bool onlyConcreteClasses = true);
        IEnumerable<Type> FindClassesOfType(Type assignTypeFrom, bool onlyConcreteClasses = true);
        IList<Assembly> GetAssemblies();
    }

    /// <summary>Finds types in the host's libraries and the parts' assemblies.</summary>
    public class AppTypeFinder : ITypeFinder
    {
        private readonly IList<Assembly> _assemblies;

        public AppTypeFinder(IList<Assembly> assemblies) => _assemblies = assemblies;

        public IList<Assembly> GetAssemblies() => _assemblies;

        public IEnumerable<Type> FindClassesOfType<T>(bool onlyConcreteClasses = true) => FindClassesOfType(typeof(T), onlyConcreteClasses);

        public IEnumerable<Type> FindClassesOfType(Type assignTypeFrom, bool onlyConcreteClasses = true)
        {
            foreach (var type in _assemblies.SelectMany(a => a.GetTypes()))
            {
                // With onlyConcreteClasses false, interfaces are returned too; nopCommerce's
                // finder skips them in both modes.
                if (onlyConcreteClasses && (!type.IsClass || type.IsAbstract || type.IsGenericTypeDefinition))
                    continue;
                // Open generic targets match generic base classes here as well as interfaces: a
                // class deriving from Base<int> matches typeof(Base<>).
                if (assignTypeFrom.IsAssignableFrom(type) ||
                    assignTypeFrom.IsGenericTypeDefinition && type.GetInterfaces().Concat(BaseTypes(type))
                        .Any(i => i.IsGenericType && i.GetGenericTypeDefinition() == assignTypeFrom))
                    yield return type;
            }
        }

        private static IEnumerable<Type> BaseTypes(Type type)
        {
            for (var t = type.BaseType; t != null; t = t.BaseType)
                yield return t;
        }
    }

    /// <summary>A part's start-up: adds services and middleware.</summary>
    public interface INopStartup
    {
        void ConfigureServices(IServiceCollection services, IConfiguration configuration);
        void Configure(IApplicationBuilder application);
        int Order { get; }
    }

    /// <summary>Work run once each time the host starts.</summary>
    public interface IStartupTask
    {
        /// <summary>
        /// Each default calls the other, so an implementer must override one of them; nopCommerce's
        /// interface gives neither a body.
        /// </summary>
        void Execute() => ExecuteAsync().GetAwaiter().GetResult();
        Task ExecuteAsync()
        {
            Execute();
            return Task.CompletedTask;
        }
        int Order { get; }
    }

    public interface INopFileProvider
    {
        string MapPath(string path);
        bool FileExists(string filePath);
        long FileLength(string path);
        void DeleteFile(string filePath);
        string GetFileName(string path);
        Task<byte[]> ReadAllBytesAsync(string filePath);
        string ReadAllText(string path, System.Text.Encoding encoding);
        Task<string> ReadAllTextAsync(string path, System.Text.Encoding encoding);
        FileInfo GetFileInfo(string path);
    }

    /// <summary>File access rooted at the host's content root ("~/").</summary>
    public class NopFileProvider : INopFileProvider
    {
        public static string Root { get; set; } = AppContext.BaseDirectory;

        public string MapPath(string path)
        {
            path = path.Replace("~/", "").TrimStart('/').Replace('\\', '/');
            return Path.Combine(Root, path);
        }

        public bool FileExists(string filePath) => File.Exists(filePath);
        public long FileLength(string path) => File.Exists(path) ? new FileInfo(path).Length : -1;
        public void DeleteFile(string filePath) { if (File.Exists(filePath)) File.Delete(filePath); }
        public string GetFileName(string path) => Path.GetFileName(path);
        public Task<byte[]> ReadAllBytesAsync(string filePath) => File.ReadAllBytesAsync(filePath);
        public string ReadAllText(string path, System.Text.Encoding encoding) => File.ReadAllText(path, encoding);
        public Task<string> ReadAllTextAsync(string path, System.Text.Encoding encoding) => File.ReadAllTextAsync(path, encoding);
        public FileInfo GetFileInfo(string path) => new(path);
    }
}

namespace Nop.Core.Infrastructure.DependencyManagement
{
    /// <summary>A part's registrations into the host's container.</summary>
    public interface IDependencyRegistrar
    {
        void Register(ContainerBuilder builder, Nop.Core.Infrastructure.ITypeFinder typeFinder, NopConfig config);
        int Order { get; }
    }
}
