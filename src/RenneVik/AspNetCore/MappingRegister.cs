/*
 * Registers Mapster conversions from string to long, double, float, decimal, bool, int and
 * DateTime, turning null or whitespace strings into zero, false or the SQL minimum date instead of
 * parsing them.
 */
using System.Data.SqlTypes;
using Furion.Localization;
using Mapster;

namespace RenneVik.AspNetCore;

/// <summary>
/// MappingRegister 类
/// </summary>
public class MappingRegister : IRegister
{
    /// <summary>
    /// 注册
    /// </summary>
    /// <param name="config"></param>
    public void Register( TypeAdapterConfig config )
    {
        // Null source values are not mapped, so the destination keeps what it already holds.
        config.Default.IgnoreNullValues( true );

        // 数据库字段（string）=> 类（long、double、float、decimal、bool、int、DateTime）
        config
        .ForType<string, long>()
        .MapWith( src => string.IsNullOrWhiteSpace( src ) ? 0 : src.ToLong() );
        config
        .ForType<string, double>()
        .MapWith( src => string.IsNullOrWhiteSpace( src ) ? 0D : src.ToDouble() );
        config
        .ForType<string, float>()
        .MapWith( src => string.IsNullOrWhiteSpace( src ) ? 0F : src.ToFloat() );
        config
        .ForType<string, decimal>()
        .MapWith( src => string.IsNullOrWhiteSpace( src ) ? 0M : src.ToDecimal() );
        config
        .ForType<string, bool>()
        .MapWith( src => string.IsNullOrWhiteSpace( src ) ? false : src.ToBoolean() );
        config
        .ForType<string, int>()
        .MapWith( src => string.IsNullOrWhiteSpace( src ) ? 0 : src.ToInt() );
        // Blank strings become SqlDateTime.MinValue rather than DateTime.MinValue, a value SQL
        // Server's datetime type can store.
        config
        .ForType<string, DateTime>()
        .MapWith( src => string.IsNullOrWhiteSpace( src ) ? SqlDateTime.MinValue.Value : src.ToDateTime() );
    }
}
