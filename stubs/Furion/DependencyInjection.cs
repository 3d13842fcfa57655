/*
 * 替身：Furion 框架的依赖注入标记接口；宿主把实现 IScoped 的类按其自身接口注册为作用域服务。
 */
namespace Furion.DependencyInjection;

/// <summary>
/// 作用域服务标记
/// </summary>
public interface IScoped
{
}

/// <summary>
/// 私有依赖标记
/// </summary>
public interface IPrivateDependency
{
}
