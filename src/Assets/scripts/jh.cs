/*
 * Converts LitJson values into ints, floats, strings, and lists split on delimiters. It also reads
 * those values from a two-level dictionary indexed by key and then sitid.
 */
using System.Collections.Generic;
using System.Globalization;
using LitJson;
public class jh
{
	public static List<int> get_int_list(IJsonWrapper w, char[] delimiters)
	{
		List<int> ret = new List<int>();
		// Parsing stops at the first item that is not an int, so "1,2,x,4" gives [1,2]. An empty
		// item, such as one after a trailing delimiter, also ends the list.
		string[] items = w.ToString().Split(delimiters);
		for (int i = 0; i < items.Length; i++)
		{
			int val = 0;
			if (!int.TryParse(items[i], out val))
			{
				break;
			}
			ret.Add(val);
		}
		return ret;
	}
	public static List<string> get_string_list(IJsonWrapper w, char[] delimiters)
	{
		List<string> ret = new List<string>();
		string[] items = w.ToString().Split(delimiters);
		for (int i = 0; i < items.Length; i++)
		{
			// Each item is trimmed, and empty items are kept.
			ret.Add(items[i].Trim());
		}
		return ret;
	}
	public static List<float> get_float_list(IJsonWrapper w, char[] delimiters)
	{
		List<float> ret = new List<float>();
		string[] items = w.ToString().Split(delimiters);
		for (int i = 0; i < items.Length; i++)
		{
			float val = 0;
			if (!float.TryParse(items[i], NumberStyles.Float, CultureInfo.InvariantCulture, out val))
			{
				break;
			}
			ret.Add(val);
		}
		return ret;
	}
	/// <summary>
	/// Doubles are truncated, so 3.9 becomes 3. Strings that cannot be parsed, and any other type,
	/// give 0.
	/// </summary>
	public static int get_int(IJsonWrapper w)
	{
		if (w.IsInt)
			return w.GetInt();

		if (w.IsDouble)
			return (int)w.GetDouble();

		if (w.IsString)
		{
			int ret;
			if (!int.TryParse(w.GetString(), out ret))
			{
				return default(int);
			}
			return ret;

		}

		return default(int);
	}
	public static string get_string(IJsonWrapper w)
	{
		if (w.IsString)
			return w.GetString();
		if (w.IsDouble)
			return w.GetDouble().ToString();
		if (w.IsInt)
			return w.GetInt().ToString();

		return string.Empty;
	}
	public static List<int> get_int_list(Dictionary<string, Dictionary<string, JsonData>> d,
		string key, string sitid, char[] delim)
	{
		// Unlike the single-value lookups below, this indexes the dictionaries directly, so a
		// missing key or sitid throws KeyNotFoundException instead of returning a default.
		return get_int_list(d[key][sitid], delim);
	}
	public static List<float> get_float_list(Dictionary<string, Dictionary<string, JsonData>> d,
		string key, string sitid, char[] delim)
	{
		return get_float_list(d[key][sitid], delim);
	}
	/// <summary>
	/// Returns defaultvalue when either the key or the sitid is missing. A value that is present
	/// but cannot be converted still gives 0.
	/// </summary>
	public static int get_int(Dictionary<string, Dictionary<string, JsonData>> d,
		string key, string sitid, int defaultvalue = 0)
	{
		Dictionary<string, JsonData> level;
		if (!d.TryGetValue(key, out level))
		{
			return defaultvalue;
		}
		JsonData value;
		if (!level.TryGetValue(sitid, out value))
		{
			return defaultvalue;
		}
		return get_int(value);
	}
	public static float get_float(IJsonWrapper w)
	{
		if (w.IsInt)
			return w.GetInt();

		if (w.IsDouble)
			return (float)w.GetDouble();

		if (w.IsString)
		{
			float ret;
			// Parsing uses the invariant culture, so "1.5" reads as 1.5 whatever the device
			// locale.
			if (!float.TryParse(w.GetString(), NumberStyles.Float, CultureInfo.InvariantCulture, out ret))
			{
				return default(float);
			}
			return ret;

		}

		return default(float);
	}
	public static float get_float(Dictionary<string, Dictionary<string, JsonData>> d,
		string key, string sitid, float defaultvalue = 0)
	{
		Dictionary<string, JsonData> level;
		if (!d.TryGetValue(key, out level))
		{
			return defaultvalue;
		}
		JsonData value;
		if (!level.TryGetValue(sitid, out value))
		{
			return defaultvalue;
		}
		return get_float(value);
	}
	public static string get_string(Dictionary<string, Dictionary<string, JsonData>> d,
		string key, string sitid, string defaultvalue = "")
	{
		Dictionary<string, JsonData> level;
		if (!d.TryGetValue(key, out level))
		{
			return defaultvalue;
		}
		JsonData value;
		if (!level.TryGetValue(sitid, out value))
		{
			return defaultvalue;
		}
		return get_string(value);
	}
}
