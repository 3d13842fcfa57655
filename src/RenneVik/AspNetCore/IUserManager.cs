namespace RenneVik.AspNetCore;

/// <summary>
/// 用户管理接口，获取当前请求的用户信息和客户端信息。
/// </summary>
public interface IUserManager
{
    /// <summary>
    /// 获取当前请求的客户端信息。
    /// </summary>
    ClientInfo? Client { get; }

    /// <summary>
    /// 获取用户Id。
    /// </summary>
    long UserId { get; }

    /// <summary>
    /// 获取用户租户Id。
    /// </summary>
    long TenantId { get; }

    /// <summary>
    /// 获取用户账户。
    /// </summary>
    string Account { get; }

    /// <summary>
    /// 获取用户真实姓名
    /// </summary>
    string RealName { get; }

    /// <summary>
    /// 是否是超级管理员（企业管理员）
    /// </summary>
    bool IsSuperAdmin { get; }

    /// <summary>
    /// 获取一个值，该值指定企业Id
    /// </summary>
    long OwnerId { get; }

    /// <summary>
    /// 获取一个值，该值指定企业名称
    /// </summary>
    string OwnerName { get; }

    /// <summary>
    /// 获取用户的访问Project
    /// </summary>
    long ProjectId { get; }

    /// <summary>
    /// 获取一个值，该值指定Project名称
    /// </summary>
    string ProjectName { get; }

    /// <summary>
    /// 获取一个值，该值指定团队Id
    /// </summary>
    long CorpId { get; }

    /// <summary>
    /// 获取一个值，该值指定团队名称
    /// </summary>
    string CorpName { get; }

    /// <summary>
    /// 获取一个值，该值指定人员所属分组Id
    /// </summary>
    long TeamId { get; }

    /// <summary>
    /// 获取一个值，该值指定人员所属分组名称
    /// </summary>
    string TeamName { get; }

    /// <summary>
    /// 获取一个值，该值指定用户管辖的分组编号集合
    /// </summary>
    IEnumerable<long> ManageTeamIds { get; }

    /// <summary>
    /// 获取一个值，该值指定用户管辖的分组名称集合
    /// </summary>
    IEnumerable<string> ManageTeamNames { get; }

    /// <summary>
    /// 获取一个值，该值指定微信公众号OpenId
    /// </summary>
    string OpenId { get; }

    /// <summary>
    /// 获取一个值，该值指定userId的手机号
    /// </summary>
    string Phone { get; }

    /// <summary>
    /// 获取指定声明类型的声明。
    /// </summary>
    /// <typeparam name="TValue">要获取的声明值的类型。</typeparam>
    /// <param name="claimType">声明类型。</param>
    /// <returns><typeparamref name="TValue"/> 声明值。</returns>
    TValue? GetValue<TValue>(string claimType);

    /// <summary>
    /// 获取指定声明类型的声明。
    /// </summary>
    /// <param name="claimType">声明类型。</param>
    /// <returns><see cref="string"/> 声明值。</returns>
    string GetValue(string claimType);
}
