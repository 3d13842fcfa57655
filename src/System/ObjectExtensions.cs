using System.Collections;

namespace System;

/// <summary>
/// 对象扩展类
/// </summary>
public static class ObjectExtensions
{
    /// <summary>
    /// 判断对象是否有值：非 null，字符串非空白，集合非空
    /// </summary>
    /// <param name="obj">对象</param>
    /// <returns>有值时为 <see langword="true" /></returns>
    public static bool HasVal(this object? obj)
    {
        return obj switch
        {
            null => false,
            string str => !string.IsNullOrWhiteSpace(str),
            IEnumerable enumerable => enumerable.GetEnumerator().MoveNext(),
            _ => true
        };
    }
}
