/*
 * Prepares a wwwroot beside the test binaries holding a text file and an 80×60 PNG, points ASP.NET
 * Core at the loopback URL, content root and this assembly through environment variables, then
 * starts the app with Serve.Run on a pool thread with three config objects. The constructor blocks
 * until a GET of /hello.txt gets any response, so every test in the "app" collection starts
 * against a listening server and shares one HttpClient.
 */
using Furion;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;

namespace RenneVik.AspNetCore.Tests;

/// <summary>
/// 以本测试程序集为应用，经 Serve.Run 在回环端口上启动一次，供所有测试共用
/// </summary>
public sealed class AppFixture
{
    public const string BaseUrl = "http://127.0.0.1:5089";

    public HttpClient Client { get; } = new() { BaseAddress = new Uri(BaseUrl) };

    public AppFixture()
    {
        var root = AppContext.BaseDirectory;
        var webRoot = Directory.CreateDirectory(Path.Combine(root, "wwwroot")).FullName;
        File.WriteAllText(Path.Combine(webRoot, "hello.txt"), "hello");
        using (var image = new Image<Rgba32>(80, 60)) image.SaveAsPng(Path.Combine(webRoot, "pic.png"));

        Environment.SetEnvironmentVariable("ASPNETCORE_URLS", BaseUrl);
        Environment.SetEnvironmentVariable("ASPNETCORE_CONTENTROOT", root);
        Environment.SetEnvironmentVariable("ASPNETCORE_APPLICATIONNAME", typeof(AppFixture).Assembly.GetName().Name);
        // Serve.Run is not awaited, so the app keeps running on the pool thread while the
        // constructor moves on; the environment variables above must be set before this call.
        _ = Task.Run(() => Serve.Run(RunOptions.Default
            .AddConfigAndWebComponent("Demo", new { Name = "x" })
            .AddConfigAndWebComponent(new AppSettingsConfiguration { AppSettings = new AppSettingsOptions { SupportPackageNamePrefixs = ["Extra.", "other."], ExcludeAssemblies = ["Nothing.Here"] } })
            .AddConfigAndWebComponent(new { Unnamed = "y" })));

        // Makes up to 101 tries, 200 ms apart, which is about 20 seconds. Once i reaches 100 the
        // HttpRequestException is no longer caught and the fixture fails.
        for (var i = 0; ; i++)
        {
            try
            {
                Client.GetAsync("/hello.txt").GetAwaiter().GetResult();
                return;
            }
            catch (HttpRequestException) when (i < 100)
            {
                Thread.Sleep(200);
            }
        }
    }
}

[CollectionDefinition("app")]
public class AppCollection : ICollectionFixture<AppFixture>
{
}
