/*
 * Reads typed values from a small JSON sheet parsed by LitJson. WRUtil.transposeJson turns the
 * rows into a table that jh reads by column and by the row's Situation value, and TryGetInt and
 * TryGetFloatArray read a single row directly. Each test switches the culture to de-DE and puts it
 * back in finally, so the change does not reach other tests.
 */
using System.Globalization;
using LitJson;

// J34: jh typed reads from a sheet that LitJson parsed and WRUtil turned into columns.
public class DataTests : World
{
    const string Sheet = "[{\"Situation\":\"s1\",\"Difficulty\":2,\"Speed\":\"1.5\",\"Name\":\"Aid\",\"Slots\":\"1,2,x,4\",\"Rates\":\"0.5,2\",\"Bad\":\"abc\"}," +
                         "{\"Situation\":\"s2\",\"Difficulty\":3.7,\"Name\":7}," +
                         "{\"Situation\":\"Satisfy Bonus\",\"Scoring\":100}]";

    // The sheet's dot decimals read the same on a device whose language writes a decimal comma.
    [Fact]
    public void TypedReadsWithDefaultsAndBadCells()
    {
        var culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            var table = WRUtil.transposeJson(JsonMapper.ToObject<JsonData[]>(Sheet));
            Assert.Equal(2, jh.get_int(table, "Difficulty", "s1"));
            // Situation s2's Difficulty of 3.7 reads as 3, not 4.
            Assert.Equal(3, jh.get_int(table, "Difficulty", "s2"));
            // A missing column or a missing row gives the passed default of -1, but the unparsable
            // "abc" gives 0, not the default.
            Assert.Equal(-1, jh.get_int(table, "Missing", "s1", -1));
            Assert.Equal(-1, jh.get_int(table, "Difficulty", "s9", -1));
            Assert.Equal(0, jh.get_int(table, "Bad", "s1", -1));
            Assert.Equal(1.5f, jh.get_float(table, "Speed", "s1"));
            Assert.Equal(new List<float> { 0.5f, 2f }, jh.get_float_list(table, "Rates", "s1", ",".ToCharArray()));
            Assert.Equal("Aid", jh.get_string(table, "Name", "s1"));
            // The numeric Name 7 still reads as the string "7".
            Assert.Equal("7", jh.get_string(table, "Name", "s2"));
            // "1,2,x,4" gives only 1 and 2: the list ends at the first item that is not a number,
            // so 4 is dropped.
            Assert.Equal(new List<int> { 1, 2 }, jh.get_int_list(table, "Slots", "s1", ",".ToCharArray()));
            Assert.Equal(100, jh.get_int(table, "Scoring", "Satisfy Bonus"));
        }
        finally { CultureInfo.CurrentCulture = culture; }
    }

    [Fact]
    public void TryGetAssignsOnlyAPresentUsableCell()
    {
        var row = JsonMapper.ToObject<JsonData[]>(Sheet)[0];
        int n = 5;
        // A missing or unparsable cell returns false and leaves n at 5; only a usable cell writes
        // it.
        Assert.False(WRUtil.TryGetInt(row, "Missing", ref n));
        Assert.False(WRUtil.TryGetInt(row, "Bad", ref n));
        Assert.Equal(5, n);
        Assert.True(WRUtil.TryGetInt(row, "Difficulty", ref n));
        Assert.Equal(2, n);
        List<float> speeds = null;
        // A single value with no separator gives a one-item list.
        Assert.True(WRUtil.TryGetFloatArray(row, "Speed", ref speeds, ","));
        Assert.Equal(new List<float> { 1.5f }, speeds);
    }
}
