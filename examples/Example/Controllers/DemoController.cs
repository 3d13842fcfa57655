using Microsoft.AspNetCore.Mvc;

namespace Example.Controllers;

/// <summary>
/// 示例控制器：返回对象、列表、字符串和布尔值，查看统一返回格式
/// </summary>
[ApiController]
[Route("[controller]/[action]")]
public class DemoController : ControllerBase
{
    /// <summary>
    /// 返回对象
    /// </summary>
    [HttpGet]
    public Product Product() => new(1234567890123456789L, "Apple", "/img/apple.png", DateTime.Now);

    /// <summary>
    /// 返回列表
    /// </summary>
    [HttpGet]
    public List<string> List() => ["a", "b"];

    /// <summary>
    /// 返回字符串
    /// </summary>
    [HttpGet]
    public string Text() => "hello";

    /// <summary>
    /// 返回布尔值
    /// </summary>
    [HttpGet]
    public bool Check(bool ok) => ok;
}

/// <summary>
/// 示例商品
/// </summary>
public record Product(long Id, string Name, string Image, DateTime Created);
