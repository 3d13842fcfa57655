/*
 * Defines the application under test, loaded by Serve.Run from this assembly. A startup class
 * registers a static-dictionary ICache and a path-switch fallback request service. The app also
 * contains a SignalR hub and a controller whose actions each return one kind of result for the
 * test classes to check.
 */
using System.Collections.Concurrent;
using System.ComponentModel.DataAnnotations;
using Furion;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.SignalR;
using NetTopologySuite.Geometries;
using RenneVik.Caching;
using RenneVik.Service;

namespace RenneVik.AspNetCore.Tests;

/// <summary>
/// 测试应用自己的启动类：注册应用提供的 ICache 与缺省请求处理服务
/// </summary>
public class TestStartup : AppStartup
{
    /// <summary>
    /// Both services are singletons. The cache holds no state of its own because its data sits in
    /// the static Items.
    /// </summary>
    public void ConfigureServices(IServiceCollection services)
    {
        services.AddSingleton<ICache, TestCache>();
        services.AddSingleton<IDefaultHttpRequestService, TestDefaultRequestService>();
    }
}

public class TestCache : ICache
{
    /// <summary>
    /// Static, so test code and the in-process app share the same entries.
    /// </summary>
    public static readonly ConcurrentDictionary<string, object> Items = new();

    /// <summary>
    /// A missing key gives default. A present key is cast to T, which throws if the stored value is
    /// another type. The CacheType argument is not used.
    /// </summary>
    public T? Retrieve<T>(string key, CacheType type) => Items.TryGetValue(key, out var value) ? (T)value : default;
}

public class TestDefaultRequestService : IDefaultHttpRequestService
{
    /// <summary>
    /// Paths other than the three listed give null rather than a result.
    /// </summary>
    public Task<IActionResult?> ExecuteAsync(HttpContext context, CancellationToken cancellationToken) => Task.FromResult<IActionResult?>(context.Request.Path.Value switch
    {
        "/fallback/missing" => new NotFoundResult(),
        "/fallback/teapot" => new StatusCodeResult(418),
        "/fallback/content" => new ContentResult { Content = "handled" },
        _ => null
    });
}

public class ChatHub : Hub
{
    public object Echo(long id) => new { SomeId = id };
}

public class Item
{
    public long Id { get; set; }
    public string? Image { get; set; }
    public DateTime Created { get; set; }
    public bool Flag { get; set; }
    /// <summary>
    /// Required makes "{}" posted to Echo fail validation on Name.
    /// </summary>
    [Required]
    public string? Name { get; set; }
}

[ApiController]
[Route("test/[action]")]
public class TestController(IUserManager userManager) : ControllerBase
{
    [HttpGet]
    public Item Item() => new() { Id = 9007199254740993, Image = "/img/a.png", Created = new DateTime(2024, 5, 6, 7, 8, 9), Name = "n" };

    [HttpGet]
    public List<int> List() => [1, 2];

    [HttpGet]
    public string Text() => "hello";

    /// <summary>
    /// Returns false, for which the tests expect an envelope with errorCode 400.
    /// </summary>
    [HttpGet]
    public bool No() => false;

    [HttpGet]
    public Task<ActionResult<int>> Number() => Task.FromResult<ActionResult<int>>(7);

    [HttpGet]
    public int Fail() => throw new InvalidOperationException("boom");

    [HttpPost]
    public Item Echo(Item item) => item;

    [HttpGet]
    public Point Point() => new(1.5, 2.5);

    [HttpGet]
    public string Limited() => "ok";

    [HttpGet]
    public XlsxFileResult Xlsx() => new(new MemoryStream(Enumerable.Range(0, 100).Select(i => (byte)i).ToArray()))
    {
        FileDownloadName = "report.xlsx",
        EnableRangeProcessing = true
    };

    [HttpGet, Authorize]
    public object Me() => new { userManager.UserId, userManager.OwnerId, userManager.ManageTeamIds, userManager.ProjectId, userManager.IsSuperAdmin };

    [HttpGet, Authorize]
    public IActionResult Forbidden() => Forbid();

    [HttpGet, Authorize(Roles = "Admin")]
    public string Admin() => "ok";
}
