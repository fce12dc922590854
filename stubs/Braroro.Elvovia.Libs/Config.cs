// Replacement of the maker's configuration helpers: each [ConfigSection] class is bound from its section of the settings.
using System;
using System.Reflection;
using Braroro.Elvovia.Libs.DependencyInjection;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Braroro.Elvovia.TC.Libs.Abstractions.Config
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ConfigSectionAttribute : Attribute
    {
        public ConfigSectionAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public static class ConfigRegistration
    {
        public static void RegisterConfig<TI, T>(this DependencyFactoryBase factory) where TI : class where T : class, TI, new()
        {
            var config = new T();
            factory.Configuration.GetSection(typeof(T).GetCustomAttribute<ConfigSectionAttribute>().Name).Bind(config);
            factory.Services.AddSingleton<TI>(config);
        }
    }
}
