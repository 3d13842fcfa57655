/*
 * 替身：Furion 框架的多语言 L 类，经应用注册的 IStringLocalizer 本地化，没有时返回默认文本。
 */
using Microsoft.Extensions.Localization;

namespace Furion.Localization;

/// <summary>
/// 多语言静态类
/// </summary>
public static class L
{
    /// <summary>
    /// 获取本地化文本；名称为空时本地化默认文本本身
    /// </summary>
    public static string Get(string name, string defaultValue)
    {
        var localizer = App.GetService<IStringLocalizer>();
        var localized = localizer?[string.IsNullOrEmpty(name) ? defaultValue : name];
        return localized == null || localized.ResourceNotFound ? defaultValue : localized.Value;
    }
}
