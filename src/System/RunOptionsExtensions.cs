/*
 * Adds extra JSON configuration sources, built from a supplied object during host setup, and then
 * registers a web component. Every overload funnels into the generic two-argument form, which
 * defaults the name to empty, the object to null and the component to WebComponent. When the
 * object is an AppSettingsOptions or an AppSettingsConfiguration, GetAppSettings merges its
 * assembly and package-prefix lists into what the configuration already holds. GetConfigStream
 * then serializes the result with Newtonsoft.Json into a stream. Any other object is added as it
 * is, optionally under a key, followed by a merged default prefix list.
 */
using Furion;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.Extensions.Configuration;
using StackExchange.Redis;
using Swashbuckle;
using Swashbuckle.AspNetCore.SwaggerGen;
using RenneVik;
using RenneVik.AspNetCore;
using RenneVik.Caching;
using RenneVik.Enums;

namespace System;

/// <summary>
/// RunOptions 运行配置的扩展类
/// </summary>
public static class RunOptionsExtensions
{
    /// <summary>
    /// 添加 配置类 和 web组件
    /// </summary>
    /// <param name="name">配置 Key 名称</param>
    /// <param name="config">配置对象</param>
    /// <returns></returns>
    public static RunOptions AddConfigAndWebComponent<TComponent>(this RunOptions options, string name, object? config)
        where TComponent : class, IWebComponent, new()
    {
        options.ConfigureInject((builder, injectOptions) =>
        {
            // The callback only runs when the application configuration is built, so config and
            // name are captured here and read at that time, not when this method is called.
            injectOptions.ConfigureAppConfiguration((context, cfb) =>
            {
                AppSettingsConfiguration? appSettings = GetAppSettings(context.Configuration, config);
                if (appSettings != null)
                {
                    cfb.AddJsonStream(GetConfigStream(appSettings));
                    // Returning here skips the default prefix source below, because the merge
                    // already added RenneVik.; VelraTro. is then present only if it was configured
                    // or supplied.
                    return;
                }
                else if (config.HasVal())
                {
                    if (name.HasVal())
                    {
                        // A name wraps the object under one trimmed key; for example, name " Cache
                        // " gives the JSON {"Cache": {...}}, so the object becomes that section.
                        cfb.AddJsonStream(GetConfigStream(new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase) { { name.Trim(), config! } }));
                    }
                    else
                    {
                        // Without a name, the object's own properties become top-level
                        // configuration keys.
                        cfb.AddJsonStream(GetConfigStream(config!));
                    }
                }

                // This line is reached for null, named and unnamed configs alike: the prefixes
                // RenneVik. and VelraTro. are merged into the AppSettings read from the current
                // configuration.
                cfb.AddJsonStream(GetConfigStream(GetAppSettings(context.Configuration, new AppSettingsOptions() { SupportPackageNamePrefixs = ["RenneVik.", "VelraTro."] })));
            });
        });
        options.AddWebComponent<TComponent>();
        return options;
    }

    /// <summary>
    /// 添加 配置类 和 web组件
    /// </summary>
    /// <param name="config">配置对象</param>
    /// <returns></returns>
    public static RunOptions AddConfigAndWebComponent<TComponent>(this RunOptions options, object? config) where TComponent : class, IWebComponent, new()
    {
        return options.AddConfigAndWebComponent<TComponent>(string.Empty, config);
    }

    /// <summary>
    /// 添加 配置类 和 web组件
    /// </summary>
    /// <returns></returns>
    public static RunOptions AddConfigAndWebComponent<TComponent>(this RunOptions options) where TComponent : class, IWebComponent, new()
    {
        // A null config adds only the default prefix source when the configuration is built.
        return options.AddConfigAndWebComponent<TComponent>(null);
    }

    /// <summary>
    /// 添加 配置类 和 web组件
    /// </summary>
    /// <param name="name">配置 Key 名称</param>
    /// <param name="config">配置对象</param>
    /// <returns></returns>
    public static RunOptions AddConfigAndWebComponent(this RunOptions options, string name, object? config)
    {
        // The non-generic overloads use WebComponent as the component type.
        return options.AddConfigAndWebComponent<WebComponent>(name, config);
    }

    /// <summary>
    /// 添加 配置类 和 web组件
    /// </summary>
    /// <param name="config">配置对象</param>
    /// <returns></returns>
    public static RunOptions AddConfigAndWebComponent(this RunOptions options, object? config)
    {
        return options.AddConfigAndWebComponent<WebComponent>(string.Empty, config);
    }

    /// <summary>
    /// 添加 配置类 和 web组件
    /// </summary>
    /// <returns></returns>
    public static RunOptions AddConfigAndWebComponent(this RunOptions options)
    {
        return options.AddConfigAndWebComponent<WebComponent>(null);
    }

    /// <summary>
    /// 获取配置流
    /// </summary>
    /// <param name="config"></param>
    /// <returns></returns>
    private static MemoryStream? GetConfigStream(object? config)
    {
        if (config.HasVal())
        {
            // Serialization uses JsonConstant.CacheSerializerSettings, so the keys written to
            // configuration follow whatever naming those settings apply.
            string str = Newtonsoft.Json.JsonConvert.SerializeObject(config, JsonConstant.CacheSerializerSettings);
            if (!str.HasVal())
            {
                return null;
            }

            return new MemoryStream(System.Text.Encoding.UTF8.GetBytes(str));
        }

        return null;
    }

    /// <summary>
    /// 获取配置 AppSettingsOptions
    /// </summary>
    /// <param name="configuration"></param>
    /// <returns></returns>
    private static AppSettingsConfiguration? GetAppSettings(IConfiguration configuration, object? config = null)
    {
        AppSettingsOptions? appSettingsOptions = null;
        if (config.HasVal())
        {
            if (config is AppSettingsOptions suppliedOptions)
            {
                appSettingsOptions = suppliedOptions;
            }
            else if (config is AppSettingsConfiguration suppliedConfiguration && suppliedConfiguration.AppSettings.HasVal())
            {
                appSettingsOptions = suppliedConfiguration.AppSettings;
            }
        }

        if (appSettingsOptions != null)
        {
            // Binding the whole current configuration makes the lists start from what the
            // AppSettings section already holds; nulls are replaced so that the merge below also
            // works on an empty configuration.
            AppSettingsConfiguration appSettings = configuration.Get<AppSettingsConfiguration>() ?? new AppSettingsConfiguration();
            appSettings.AppSettings ??= new AppSettingsOptions();
            appSettings.AppSettings.SupportPackageNamePrefixs ??= [];
            List<string> supportPackageNamePrefixs = appSettings.AppSettings.SupportPackageNamePrefixs.ToList();
            // 合并配置
            if (appSettingsOptions.SupportPackageNamePrefixs.HasVal())
            {
                foreach (string supportPackageNamePrefix in appSettingsOptions.SupportPackageNamePrefixs)
                {
                    // Comparison ignores case, keeps the existing order and appends new entries;
                    // for example, existing ["rennevik.", "App."] merged with ["App.", "Biz."]
                    // gives ["rennevik.", "App.", "Biz."], and RenneVik. is not added again
                    // because rennevik. matches.
                    if (!supportPackageNamePrefixs.Contains(supportPackageNamePrefix, StringComparer.OrdinalIgnoreCase))
                    {
                        supportPackageNamePrefixs.Add(supportPackageNamePrefix);
                    }
                }
            }
            // 最后追加 RenneVik
            if (!supportPackageNamePrefixs.Contains("RenneVik.", StringComparer.OrdinalIgnoreCase))
            {
                supportPackageNamePrefixs.Add("RenneVik.");
            }

            // Distinct also drops case-variant duplicates that came from the configuration itself,
            // keeping the first spelling.
            appSettings.AppSettings.SupportPackageNamePrefixs = [.. supportPackageNamePrefixs.Distinct(StringComparer.OrdinalIgnoreCase)];

            // The external and excluded assembly lists are only rewritten when the supplied
            // options carry values; otherwise they keep their bound values.
            if (appSettingsOptions.ExternalAssemblies.HasVal())
            {
                List<string> externalAssemblies = (appSettings.AppSettings.ExternalAssemblies ?? Array.Empty<string>()).ToList();
                foreach (var externalAssembly in appSettingsOptions.ExternalAssemblies)
                {
                    if (!externalAssemblies.Contains(externalAssembly, StringComparer.OrdinalIgnoreCase))
                    {
                        externalAssemblies.Add(externalAssembly);
                    }
                }
                appSettings.AppSettings.ExternalAssemblies = [.. externalAssemblies.Distinct(StringComparer.OrdinalIgnoreCase)];
            }

            if (appSettingsOptions.ExcludeAssemblies.HasVal())
            {
                List<string> excludeAssemblies = (appSettings.AppSettings.ExcludeAssemblies ?? Array.Empty<string>()).ToList();
                foreach (var excludeAssembly in appSettingsOptions.ExcludeAssemblies)
                {
                    if (!excludeAssemblies.Contains(excludeAssembly, StringComparer.OrdinalIgnoreCase))
                    {
                        excludeAssemblies.Add(excludeAssembly);
                    }
                }
                appSettings.AppSettings.ExcludeAssemblies = [.. excludeAssemblies.Distinct(StringComparer.OrdinalIgnoreCase)];
            }

            return appSettings;
        }

        // Null tells the caller that the object was not an options type, so the caller adds it as
        // a plain configuration source instead.
        return null;
    }
}
