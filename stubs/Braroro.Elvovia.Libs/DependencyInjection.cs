// Replacement of the maker's dependency injection library: registrations go to Microsoft.Extensions.DependencyInjection.
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Braroro.Elvovia.Libs.DependencyInjection
{
    /// <summary>
    /// Handed to services that build collaborators themselves (see ResolveRestClient).
    /// </summary>
    public interface IDependencyResolver
    {
    }

    public abstract class DependencyFactoryBase : IDependencyResolver
    {
        public IServiceCollection Services { get; private set; }

        public IConfiguration Configuration { get; private set; }

        public void Initialize(IServiceCollection services, IConfiguration configuration)
        {
            Services = services;
            Configuration = configuration;
            OnInitialize();
        }

        protected abstract void OnInitialize();

        protected void RegisterType<TI, T>() where TI : class where T : class, TI
            => Services.AddTransient<TI, T>();

        protected void RegisterTypeAsSingleton<TI, T>() where TI : class where T : class, TI
            => Services.AddSingleton<TI, T>();
    }

    public abstract class DependencyFactoryBase<T> : DependencyFactoryBase where T : DependencyFactoryBase<T>, new()
    {
        public static T Instance { get; } = new T();
    }
}
