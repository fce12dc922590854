// Replacement of the maker's service hosting base: hosted services with an optional timer.
using System;
using System.Threading;
using System.Threading.Tasks;
using Braroro.Elvovia.Libs.DependencyInjection;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.Abstractions.Util;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Braroro.Elvovia.TC.Libs.Abstractions.ServiceHosting
{
    public abstract class HostedServiceBase : IHostedService, IDisposable
    {
        private Timer timer;

        public async Task StartAsync(CancellationToken cancellationToken)
        {
            await ExecuteAsync(cancellationToken);
            Logger.Info($"{GetType().Name} started");
        }

        public Task StopAsync(CancellationToken cancellationToken)
        {
            timer?.Change(Timeout.Infinite, Timeout.Infinite);
            Logger.Info($"{GetType().Name} stopped");
            return Task.CompletedTask;
        }

        protected abstract Task ExecuteAsync(CancellationToken cancellationToken);

        /// <summary>
        /// Calls OnTimerElapsed after DueTime and then every Period; a tick that throws is logged.
        /// </summary>
        protected void StartTimer(TimerOptions options)
        {
            timer = new Timer(state =>
            {
                try
                {
                    OnTimerElapsed(state);
                }
                catch (Exception e)
                {
                    Logger.Error($"{GetType().Name} timer", e);
                }
            }, null, options.DueTime, options.Period);
        }

        protected virtual void OnTimerElapsed(object state)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                timer?.Dispose();
            }
        }
    }

    public static class ServiceRegistration
    {
        public static void RegisterService<T>(this DependencyFactoryBase factory) where T : HostedServiceBase
            => factory.Services.AddHostedService<T>();
    }
}

namespace Braroro.Elvovia.TC.Libs.Abstractions.Util
{
    /// <summary>
    /// Bound from a "Timer" setting, e.g. { "DueTime": "00:00:05", "Period": "00:01:00" }.
    /// </summary>
    public class TimerOptions
    {
        public TimeSpan DueTime { get; set; }

        public TimeSpan Period { get; set; }
    }

    public interface ICrypter
    {
        string Decrypt(string text);
    }

    /// <summary>
    /// Stand-in for the maker's crypter: settings hold the password as plain text, returned as it is.
    /// </summary>
    public class PlainCrypter : ICrypter
    {
        public string Decrypt(string text) => text;
    }
}
