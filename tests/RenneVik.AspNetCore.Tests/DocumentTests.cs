/*
 * Reads the Swagger JSON for the Default group and checks which response schema each test action
 * documents for status 200. It also checks that both "/" and "/kapi/" return a page containing
 * "swagger-ui".
 */
using Newtonsoft.Json.Linq;

namespace RenneVik.AspNetCore.Tests;

[Collection("app")]
public class DocumentTests(AppFixture app)
{
    [Fact]
    public async Task Swagger_documents_the_envelope_and_both_pages_answer()
    {
        var paths = JObject.Parse(await app.Client.GetStringAsync("/swagger/Default/swagger.json"))["paths"]!;
        // Takes the first operation under the path, reading the property and then its value, and
        // returns the $ref of its 200 application/json schema.
        string? Schema(string path) => (string?)paths[path]!.First!.First!["responses"]!["200"]!["content"]!["application/json"]!["schema"]!["$ref"];

        // An object result is named after its type, e.g. Item becomes ItemResponse. List<int>
        // becomes Int32ListResultResponse, and strings and ints get ValueResult wrappers.
        Assert.Equal("#/components/schemas/ItemResponse", Schema("/test/Item"));
        Assert.Equal("#/components/schemas/Int32ListResultResponse", Schema("/test/List"));
        Assert.Equal("#/components/schemas/StringValueResultResponse", Schema("/test/Text"));
        Assert.Equal("#/components/schemas/Int32ValueResultResponse", Schema("/test/Number"));
        // The bool action and the IActionResult action both document the bare Response schema.
        Assert.Equal("#/components/schemas/Response", Schema("/test/No"));
        Assert.Equal("#/components/schemas/Response", Schema("/test/Forbidden"));

        Assert.Contains("swagger-ui", await app.Client.GetStringAsync("/"));
        Assert.Contains("swagger-ui", await app.Client.GetStringAsync("/kapi/"));
    }
}
