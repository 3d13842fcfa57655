using System.Data.SqlTypes;
using System.Net;
using System.Net.Http.Headers;
using Mapster;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using StackExchange.Redis;

namespace RenneVik.AspNetCore.Tests;

[Collection("app")]
public class ServicesTests(AppFixture app)
{
    [Fact]
    public async Task Hub_speaks_newtonsoft_json_with_the_library_settings()
    {
        // The client must also use the Newtonsoft protocol so both sides speak the same hub JSON.
        var connection = new HubConnectionBuilder().WithUrl(AppFixture.BaseUrl + "/ChatHub").AddNewtonsoftJsonProtocol().Build();
        await connection.StartAsync();
        // The hub returns { SomeId = 5L }, and the test expects camelCase "someId" holding the
        // string "5", the same long-as-string rule as the MVC output.
        var result = await connection.InvokeAsync<JObject>("Echo", 5L);
        await connection.DisposeAsync();

        Assert.Equal(JTokenType.String, result["someId"]!.Type);
        Assert.Equal("5", (string?)result["someId"]);
    }

    [Fact]
    public async Task Rate_limit_rule_refuses_the_request_past_its_limit()
    {
        var codes = new List<HttpStatusCode>();
        // Expects OK, OK, then 429. The test depends on no other request having hit /test/limited
        // earlier within the rule's window.
        for (var i = 0; i < 3; i++) codes.Add((await app.Client.GetAsync("/test/limited")).StatusCode);
        Assert.Equal([HttpStatusCode.OK, HttpStatusCode.OK, HttpStatusCode.TooManyRequests], codes);
    }

    [Fact]
    public async Task Unmatched_routes_go_to_the_default_request_service()
    {
        // No controller route matches these paths, so TestDefaultRequestService answers: 404, 418
        // and a "handled" content result.
        Assert.Equal(HttpStatusCode.NotFound, (await app.Client.GetAsync("/fallback/missing")).StatusCode);
        Assert.Equal((HttpStatusCode)418, (await app.Client.GetAsync("/fallback/teapot")).StatusCode);
        var content = await app.Client.GetAsync("/fallback/content");
        Assert.Equal((HttpStatusCode.OK, "handled"), (content.StatusCode, await content.Content.ReadAsStringAsync()));
    }

    [Fact]
    public async Task Xlsx_result_sends_the_stream_and_serves_ranges()
    {
        var whole = await app.Client.GetAsync("/test/xlsx");
        Assert.Equal("application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", whole.Content.Headers.ContentType?.MediaType);
        Assert.Equal("report.xlsx", whole.Content.Headers.ContentDisposition?.FileName);
        // The body must be the 100 bytes 0..99 exactly as the action's MemoryStream holds them.
        Assert.Equal(Enumerable.Range(0, 100).Select(i => (byte)i), await whole.Content.ReadAsByteArrayAsync());

        var request = new HttpRequestMessage(HttpMethod.Get, "/test/xlsx");
        // Range 0-9 asks for the first ten bytes; because the action sets EnableRangeProcessing,
        // the answer is 206 with bytes 0..9.
        request.Headers.Range = new RangeHeaderValue(0, 9);
        var part = await app.Client.SendAsync(request);
        Assert.Equal(HttpStatusCode.PartialContent, part.StatusCode);
        Assert.Equal(Enumerable.Range(0, 10).Select(i => (byte)i), await part.Content.ReadAsByteArrayAsync());
    }

    /// <summary>
    /// Source for the mapping test: every member is a string whose name matches a member of Values.
    /// </summary>
    public class Texts
    {
        public string? L { get; set; }
        public string? D { get; set; }
        public string? F { get; set; }
        public string? M { get; set; }
        public string? B { get; set; }
        public string? I { get; set; }
        public string? T { get; set; }
    }

    public record Values(long L, double D, float F, decimal M, bool B, int I, DateTime T);

    [Fact]
    public void Mapster_maps_strings_onto_typed_members()
    {
        // Empty or blank strings map to each type's zero or false. DateTime is the exception and
        // becomes SqlDateTime.MinValue instead of DateTime.MinValue.
        Assert.Equal(new Values(0, 0, 0, 0, false, 0, SqlDateTime.MinValue.Value),
            new Texts { L = "", D = " ", F = "", M = "", B = "", I = "", T = "" }.Adapt<Values>());
        // Parseable strings map to their values, e.g. "1.5" gives 1.5 as double, float and decimal
        // alike.
        Assert.Equal(new Values(12, 1.5, 1.5F, 1.5M, true, 12, new DateTime(2024, 5, 6)),
            new Texts { L = "12", D = "1.5", F = "1.5", M = "1.5", B = "true", I = "12", T = "2024-05-06" }.Adapt<Values>());
    }

    [Fact]
    public async Task Serial_numbers_count_per_prefix_and_day_in_redis()
    {
        // A fresh GUID prefix gives a new Redis counter, so the first number is always 00001
        // whatever earlier runs left behind.
        var prefix = "SN" + Guid.NewGuid().ToString("N");
        var today = DateTime.Today.ToString("yyyyMMdd");

        // The number is the day as yyyyMMdd followed by a five-digit counter. The sync and async
        // calls share one counter, while prefix + "b" starts its own.
        Assert.Equal(today + "00001", prefix.ToNewByDate());
        Assert.Equal(today + "00002", prefix.ToNewByDate());
        Assert.Equal(today + "00003", await prefix.ToNewByDateAsync());
        Assert.Equal(today + "00001", await (prefix + "b").ToNewByDateAsync());

        // The key is the prefix plus the day, and its TTL must lie between 23 hours and one day.
        var ttl = await ConnectionMultiplexer.Connect("127.0.0.1:6379").GetDatabase().KeyTimeToLiveAsync(prefix + today);
        Assert.InRange(ttl!.Value, TimeSpan.FromHours(23), TimeSpan.FromDays(1));
    }

    [Fact]
    public async Task Serial_numbers_stay_unique_when_the_first_calls_of_a_day_come_together()
    {
        var prefix = "SN" + Guid.NewGuid().ToString("N");
        // Fifty concurrent first calls for a new prefix must still give fifty distinct numbers.
        var numbers = await Task.WhenAll(Enumerable.Range(0, 50).Select(_ => prefix.ToNewByDateAsync()));
        Assert.Equal(50, numbers.Distinct().Count());
    }
}
