namespace System;

/// <summary>
/// 类型扩展类
/// </summary>
public static class TypeExtensions
{
    /// <summary>
    /// 判断是否为简单类型：基元类型、枚举、string、decimal、DateTime、DateTimeOffset、TimeSpan、Guid 及其可空类型
    /// </summary>
    /// <param name="type">类型</param>
    /// <returns>简单类型时为 <see langword="true" /></returns>
    public static bool IsSimpleType(this Type type)
    {
        type = Nullable.GetUnderlyingType(type) ?? type;
        return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime)
            || type == typeof(DateTimeOffset) || type == typeof(TimeSpan) || type == typeof(Guid);
    }
}
