/*
 * Covers JSON text handling. JSON.Parse reads from a position passed by ref, so p is reset to 0
 * before each parse, and JSON.Stringify writes a value back to text. JSONFile loads a file found
 * under Resources.Root, applies its #inherit, #define and #ifdef lines, and takes any key the
 * child does not set from its parent. Culture and preprocessor symbols are shared state, so both
 * are put back in finally.
 */
using System.Globalization;
using System.IO;

// J33: JSON / JSONValue parse and write JSON text; JSONFile loads a config with its preprocessor.
public class JsonTests : World
{
    // Written numbers keep the dot on a device whose language writes a decimal comma.
    [Fact]
    public void ParseAndStringifyRoundTrip()
    {
        var culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            int p = 0;
            // The text has escaped quotes, a negative exponent (-2.5e1 is -25), a null inside a
            // list and a nested object.
            var v = JSON.Parse("{ \"name\": \"Aid \\\"A\\\"\", \"n\": -2.5e1, \"f\": 0.25, \"ok\": true, \"list\": [1, null, {\"x\": 3}] }", ref p);
            Assert.True(v.IsObject());
            Assert.Equal("Aid \"A\"", v.object_value["name"].string_value);
            Assert.Equal(-25.0, v.object_value["n"].number_value);
            Assert.True(v.object_value["ok"].bool_value);
            Assert.Equal(3.0, v.object_value["list"].array_value[2].object_value["x"].number_value);

            p = 0;
            // Writing, parsing and writing again must give the same text, and 0.25 must survive
            // under de-DE.
            var again = JSON.Parse(JSON.Stringify(v), ref p);
            Assert.Equal(JSON.Stringify(v), JSON.Stringify(again));
            Assert.Equal("Aid \"A\"", again.object_value["name"].string_value);
            Assert.Equal(0.25, again.object_value["f"].number_value);
        }
        finally { CultureInfo.CurrentCulture = culture; }
    }

    [Fact]
    public void BrokenTextGivesNull()
    {
        int p = 0;
        // A missing colon makes Parse return null rather than throw.
        Assert.Null(JSON.Parse("{\"a\" 1, \"b\": 2}", ref p));
    }

    // A config saved with Windows line ends, its symbols in capitals, read on a device whose language writes a decimal comma.
    [Fact]
    public void FileIsPreprocessedAndInheritsItsParent()
    {
        // Files go in a new temporary folder, and Resources.Root points there so the path
        // "Config/level.json" resolves to it.
        var root = Directory.CreateTempSubdirectory().FullName;
        Directory.CreateDirectory(Path.Combine(root, "Config"));
        File.WriteAllText(Path.Combine(root, "Config/base.json"), "{ \"speed\": 1, \"name\": \"base\", \"keep\": 7, \"pos\": \"1.5,2\" }");
        File.WriteAllText(Path.Combine(root, "Config/level.json"),
            ("#inherit Config/base\n#define HD\n{\n//-- a comment\n#ifdef HD\n\"speed\": 2,\n#else\n\"speed\": 3,\n#endif\n#ifndef HD\n\"name\": \"sd\",\n#endif\n" +
             "#ifdef android\n\"device\": \"android\",\n#endif\n\"name\": \"level\"\n}\n").Replace("\n", "\r\n"));
        Resources.Root = root;
        var culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            var file = new JSONFile("Config/level.json", true);
            var data = file.Get();
            // HD is defined, so speed is 2, not 3, and the #ifndef HD name "sd" is skipped. The
            // android branch is kept in this run. keep comes from base through #inherit, and
            // level's own name overrides base's.
            Assert.Equal(2.0, data["speed"].number_value);
            Assert.Equal("level", data["name"].string_value);
            Assert.Equal("android", data["device"].string_value);
            Assert.Equal(7.0, data["keep"].number_value);
            Assert.Equal("level", JSONFile.getString(file.GetV(), "name", true));
            var pos = Vector2.zero;
            // The string "1.5,2" becomes a Vector2 of (1.5, 2) under de-DE.
            JSONFile.JSON_GETPARAM_FLOAT2_FIELD(data, "pos", ref pos);
            Assert.Equal(new Vector2(1.5f, 2f), pos);
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
            // Clears the symbols this load defined, HD among them, so they do not carry over into
            // later loads.
            JSONFile.undefAllPreprocessVars();
        }
    }
}
