// Стенд-ин SDK плагинов разработчика (Plugin.Sdk), который не публикуется ни в одном реестре:
// только то, что вызывает плагин. Sentry здесь нет, а удаленное хранилище конфигурации заменено JSON-файлом.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using LazyCache;
using Newtonsoft.Json;
using Plugin.Sdk.Models;
using Serilog;
using TerminalService.Sdk.Interfaces;

namespace Plugin.Sdk.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PrecreationAttribute : Attribute
    {
    }
}

namespace Plugin.Sdk.Models
{
    public class GeneralTerminalInfo
    {
    }
}

namespace Plugin.Sdk.Interfaces
{
    public interface IGeneralConstantsService
    {
        string ComponentKey { get; }
    }
}

namespace Plugin.Sdk.Extensions
{
    public static class LoggerExtensions
    {
        public static ILogger WithoutSentry(this ILogger logger) => logger;
    }
}

namespace Plugin.Sdk.Services
{
    public interface IDeviceService
    {
        Guid TryGetDeviceGuid();
    }

    public class DeviceService : IDeviceService
    {
        public Guid TryGetDeviceGuid()
        {
            using (var md5 = MD5.Create())
            {
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName)));
            }
        }
    }

    public abstract class RemoteConfigurationService<T>
    {
        private readonly IAppCache _appCache;

        protected RemoteConfigurationService(ITerminalService terminalService,
                                             GeneralTerminalInfo generalTerminal,
                                             IAppCache appCache,
                                             ILogger logger)
        {
            _appCache = appCache;
        }

        protected abstract string ConfigFileName { get; }

        protected abstract T GetDefaultConfig();

        // ключ кэша включает время записи файла, поэтому измененный файл перечитывается
        public T Get() =>
            _appCache.GetOrAdd(CacheKey(), () => File.Exists(ConfigFileName)
                                                     ? JsonConvert.DeserializeObject<T>(File.ReadAllText(ConfigFileName))
                                                     : GetDefaultConfig());

        public virtual void Save(T config)
        {
            File.WriteAllText(ConfigFileName, JsonConvert.SerializeObject(config, Formatting.Indented));
            _appCache.Add(CacheKey(), config);
        }

        private string CacheKey() => ConfigFileName + File.GetLastWriteTimeUtc(ConfigFileName).Ticks;
    }
}
