using System.IO;

// J33: JSON / JSONValue parse and write JSON text; JSONFile loads a config with its preprocessor.
public class JsonTests : World
{
    [Fact]
    public void ParseAndStringifyRoundTrip()
    {
        int p = 0;
        var v = JSON.Parse("{ \"name\": \"Aid \\\"A\\\"\", \"n\": -2.5e1, \"ok\": true, \"list\": [1, null, {\"x\": 3}] }", ref p);
        Assert.True(v.IsObject());
        Assert.Equal("Aid \"A\"", v.object_value["name"].string_value);
        Assert.Equal(-25.0, v.object_value["n"].number_value);
        Assert.True(v.object_value["ok"].bool_value);
        Assert.Equal(3.0, v.object_value["list"].array_value[2].object_value["x"].number_value);

        p = 0;
        var again = JSON.Parse(JSON.Stringify(v), ref p);
        Assert.Equal(JSON.Stringify(v), JSON.Stringify(again));
        Assert.Equal("Aid \"A\"", again.object_value["name"].string_value);
    }

    [Fact]
    public void BrokenTextGivesNull()
    {
        int p = 0;
        Assert.Null(JSON.Parse("{\"a\" 1, \"b\": 2}", ref p));
    }

    [Fact]
    public void FileIsPreprocessedAndInheritsItsParent()
    {
        var root = Directory.CreateTempSubdirectory().FullName;
        Directory.CreateDirectory(Path.Combine(root, "Config"));
        File.WriteAllText(Path.Combine(root, "Config/base.json"), "{ \"speed\": 1, \"name\": \"base\", \"keep\": 7 }");
        File.WriteAllText(Path.Combine(root, "Config/level.json"),
            "#inherit Config/base\n#define hd\n{\n//-- a comment\n#ifdef hd\n\"speed\": 2,\n#else\n\"speed\": 3,\n#endif\n#ifndef hd\n\"name\": \"sd\",\n#endif\n\"name\": \"level\"\n}\n");
        Resources.Root = root;

        var file = new JSONFile("Config/level.json", true);
        var data = file.Get();
        Assert.Equal(2.0, data["speed"].number_value);
        Assert.Equal("level", data["name"].string_value);
        Assert.Equal(7.0, data["keep"].number_value);
        Assert.Equal("level", JSONFile.getString(file.GetV(), "name", true));
        JSONFile.undefAllPreprocessVars();
    }
}
