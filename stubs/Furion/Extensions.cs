/*
 * 替身：Furion 框架的对象扩展 ChangeType。
 */
using System.ComponentModel;

namespace Furion.Extensions;

/// <summary>
/// 对象扩展
/// </summary>
public static class ObsoleteObjectExtensions
{
    /// <summary>
    /// 将值转换为简单类型（含可空类型与枚举）
    /// </summary>
    public static T ChangeType<T>(this object obj) => (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(obj.ToString()!)!;
}
