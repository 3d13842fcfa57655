/*
 * Checks extension methods directly, without the server: HasVal on null, blank and empty values,
 * IsSimpleType on several types, and ToBoolean on text with a default.
 */
using RenneVik.Enums;

namespace RenneVik.AspNetCore.Tests;

public class RulesTests
{
    [Fact]
    public void HasVal_is_false_for_null_blank_and_empty()
    {
        Assert.False(((object?)null).HasVal());
        Assert.False(" ".HasVal());
        Assert.False(Array.Empty<string>().HasVal());
        Assert.True(new[] { "a" }.HasVal());
        // An anonymous object with no members still counts as having a value.
        Assert.True(new { }.HasVal());
    }

    [Fact]
    public void Simple_types_include_nullables_enums_and_value_structs()
    {
        // string counts as simple even though it is not a value type, and so do nullable ints and
        // enums.
        Assert.All([typeof(int?), typeof(ClientType), typeof(Guid), typeof(DateTimeOffset), typeof(decimal), typeof(string)], type => Assert.True(type.IsSimpleType()));
        Assert.All([typeof(object), typeof(List<int>), typeof(int[])], type => Assert.False(type.IsSimpleType()));
    }

    [Fact]
    public void ToBoolean_reads_words_and_digits_else_the_default()
    {
        Assert.True("1".ToBoolean());
        // A recognised "0" gives false even when the default is true.
        Assert.False("0".ToBoolean(true));
        Assert.True("TRUE".ToBoolean());
        // null and unrecognised text such as "x" both fall back to the default argument.
        Assert.True(((string?)null).ToBoolean(true));
        Assert.False("x".ToBoolean());
    }
}
