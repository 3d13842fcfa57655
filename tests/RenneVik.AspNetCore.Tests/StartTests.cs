/*
 * Checks start-up settings and the middleware pipeline of the running app. It reads configuration
 * and Kestrel limits through App, then makes HTTP requests for a static file, a resized image, a
 * CORS preflight and a request with forwarded headers.
 */
using Furion;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.Configuration;
using SixLabors.ImageSharp;

namespace RenneVik.AspNetCore.Tests;

[Collection("app")]
public class StartTests(AppFixture app)
{
    [Fact]
    public void Config_objects_and_merged_prefixes_reach_configuration()
    {
        // The config object added under the name "Demo" lands under the Demo section. The one
        // added without a name has its members at the configuration root.
        Assert.Equal("x", App.Configuration["Demo:Name"]);
        Assert.Equal("y", App.Configuration["Unnamed"]);
        var prefixes = App.Configuration.GetSection("AppSettings:SupportPackageNamePrefixs").Get<string[]>();
        // The fixture added "Extra." and "other.", yet the expected list holds "Other." once, two
        // library prefixes, and "Extra." last.
        Assert.Equal(["Other.", "RenneVik.", "VelraTro.", "Extra."], prefixes);
        Assert.Equal("Nothing.Here", App.Configuration["AppSettings:ExcludeAssemblies:0"]);
        var limits = App.GetOptions<KestrelServerOptions>()!.Limits;
        // Expected values are a 30-minute keep-alive, a 30-second header timeout and a request
        // body limit of 30,000,000 bytes.
        Assert.Equal((TimeSpan.FromMinutes(30), TimeSpan.FromSeconds(30), 30_000_000L), (limits.KeepAliveTimeout, limits.RequestHeadersTimeout, limits.MaxRequestBodySize));
    }

    [Fact]
    public async Task Pipeline_serves_static_files_resized_images_and_cors()
    {
        var file = await app.Client.GetAsync("/hello.txt");
        Assert.Equal("hello", await file.Content.ReadAsStringAsync());
        Assert.Equal("text/plain", file.Content.Headers.ContentType?.MediaType);
        // Static file responses also carry a Technical-Support header.
        Assert.True(file.Headers.Contains("Technical-Support"));

        // Only width is given, and the resize middleware passes a height of 0, so ImageSharp keeps
        // the aspect ratio: 80×60 at width 40 gives 40×30.
        var image = await app.Client.GetAsync("/pic.png?width=40");
        Assert.Equal("image/png", image.Content.Headers.ContentType?.MediaType);
        var info = Image.Identify(await image.Content.ReadAsStreamAsync());
        Assert.Equal((40, 30), (info.Width, info.Height));

        var preflight = new HttpRequestMessage(HttpMethod.Options, "/test/text");
        preflight.Headers.Add("Origin", "http://example.test");
        preflight.Headers.Add("Access-Control-Request-Method", "GET");
        var cors = await app.Client.SendAsync(preflight);
        // A preflight from any origin is answered with "*".
        Assert.Equal("*", cors.Headers.GetValues("Access-Control-Allow-Origin").Single());

        // With these forwarded headers the absolute image URL must use https and shop.test instead
        // of the loopback base URL.
        var forwarded = new HttpRequestMessage(HttpMethod.Get, "/test/item");
        forwarded.Headers.Add("X-Forwarded-Proto", "https");
        forwarded.Headers.Add("X-Forwarded-Host", "shop.test");
        Assert.Contains("https://shop.test/img/a.png", await (await app.Client.SendAsync(forwarded)).Content.ReadAsStringAsync());
    }
}
