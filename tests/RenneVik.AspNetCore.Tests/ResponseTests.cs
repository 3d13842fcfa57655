/*
 * Calls the test actions over HTTP and checks the JSON envelope around each result: errorCode,
 * message and data. It also checks the error envelopes for an exception and a validation failure,
 * and how the Newtonsoft settings write longs, URLs, dates and geometry and read loosely typed
 * input.
 */
using System.Net.Http.Json;
using System.Text;
using Newtonsoft.Json.Linq;

namespace RenneVik.AspNetCore.Tests;

[Collection("app")]
public class ResponseTests(AppFixture app)
{
    private async Task<JObject> GetJson(string path) => JObject.Parse(await app.Client.GetStringAsync(path));

    [Fact]
    public async Task Results_are_wrapped_by_their_kind()
    {
        // A plain object comes back with errorCode 0, message "请求成功", and the object itself under
        // data.
        var item = await GetJson("/test/item");
        Assert.Equal(0, (int)item["errorCode"]!);
        Assert.Equal("请求成功", (string?)item["message"]);
        Assert.Equal("n", (string?)item["data"]!["name"]);

        // A string is wrapped as data.value and a list as data.items.
        Assert.Equal("hello", (string?)(await GetJson("/test/text"))["data"]!["value"]);
        Assert.Equal([1, 2], (await GetJson("/test/list"))["data"]!["items"]!.Values<int>());

        // The action returns false, and the expected envelope has errorCode 400 and a null data.
        var no = await GetJson("/test/no");
        Assert.Equal(400, (int)no["errorCode"]!);
        Assert.Null(no["data"]);
    }

    [Fact]
    public async Task Exceptions_and_validation_failures_get_error_envelopes()
    {
        // The exception's message "boom" becomes the message, with errorCode 500 and type 1.
        var fail = await GetJson("/test/fail");
        Assert.Equal("boom", (string?)fail["message"]);
        Assert.Equal(500, (int)fail["errorCode"]!);
        Assert.Equal(1, (int)fail["type"]!);

        // "{}" lacks the [Required] Name, so the model state is invalid and the envelope's message
        // names the field.
        var response = await app.Client.PostAsync("/test/echo", new StringContent("{}", Encoding.UTF8, "application/json"));
        var invalid = JObject.Parse(await response.Content.ReadAsStringAsync());
        Assert.Equal(400, (int)invalid["errorCode"]!);
        Assert.Contains("Name", (string?)invalid["message"]);
    }

    [Fact]
    public async Task Json_settings_shape_output_and_read_leniently()
    {
        var data = (await GetJson("/test/item"))["data"]!;
        // 9007199254740993 is 2^53 + 1, which a double cannot hold, so the long must be written as
        // a string to survive intact.
        Assert.Equal(JTokenType.String, data["id"]!.Type);
        Assert.Equal("9007199254740993", (string?)data["id"]);
        // The relative "/img/a.png" comes back prefixed with the request's scheme and host.
        Assert.Equal(AppFixture.BaseUrl + "/img/a.png", (string?)data["image"]);
        Assert.Equal("2024-05-06 07:08:09", data["created"]!.ToString());

        // The id "12" and flag "1" are strings in the body, yet they bind to a long and a bool.
        var response = await app.Client.PostAsync("/test/echo", new StringContent("""{"id":"12","flag":"1","name":"n","created":"2024-05-06 07:08:09"}""", Encoding.UTF8, "application/json"));
        var echo = JObject.Parse(await response.Content.ReadAsStringAsync())["data"]!;
        Assert.Equal(("12", true), ((string?)echo["id"], (bool)echo["flag"]!));

        // A NetTopologySuite Point is written as GeoJSON with type and coordinates.
        var point = (await GetJson("/test/point"))["data"]!;
        Assert.Equal("Point", (string?)point["type"]);
        Assert.Equal([1.5, 2.5], point["coordinates"]!.Values<double>());
    }
}
