/*
 * Reads values from LitJson sheet data with lenient type conversion and turns rows into per-column
 * lookups. Also sets a layer on a whole transform tree and refills localized Text formats. Each
 * TryGet helper leaves its ref value unchanged when it returns false. They convert between JSON
 * strings, ints, longs and doubles using the invariant culture.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Globalization;
using LitJson;
using I2.Loc;

public static class WRUtil
{
    // Sheet rows (one a situation) to columns: result[column key][row "Situation" label] = cell.
    public static Dictionary<string, Dictionary<string, JsonData>> transposeJson(JsonData[] rows)
    {
        // Rows without a usable Situation label are skipped, as are null cells. A later row with
        // the same label overwrites the earlier cell. Rows {Situation:A, cost:3} and {Situation:B,
        // cost:5} give result["cost"] = {A:3, B:5}.
        var result = new Dictionary<string, Dictionary<string, JsonData>>();
        foreach (JsonData row in rows)
        {
            string label = null;
            if (!TryGetString(row, "Situation", ref label))
                continue;

            foreach (string key in row.Keys)
            {
                if (key == "Situation" || row[key] == null)
                    continue;
                Dictionary<string, JsonData> column;
                if (!result.TryGetValue(key, out column))
                {
                    column = new Dictionary<string, JsonData>();
                    result[key] = column;
                }
                column[label] = row[key];
            }
        }
        return result;
    }

    static bool TryGetValue(JsonData jd, string key, out JsonData value)
    {
        value = null;
        // Fails on a null or non-object node, a missing key or a JSON null, so callers never
        // receive null.
        if (jd == null || !jd.IsObject || !jd.Keys.Contains(key))
            return false;
        value = jd[key];
        return value != null;
    }

    public static bool TryGetString(JsonData jd, string key, ref string value)
    {
        JsonData v;
        if (!TryGetValue(jd, key, out v))
            return false;
        if (v.IsString)
            value = v.GetString();
        else if (v.IsDouble)
            value = v.GetDouble().ToString(CultureInfo.InvariantCulture);
        else if (v.IsInt || v.IsLong || v.IsBoolean)
            value = v.ToString();
        else
            return false;
        return true;
    }

    public static bool TryGetInt(JsonData jd, string key, ref int value)
    {
        JsonData v;
        if (!TryGetValue(jd, key, out v))
            return false;
        if (v.IsInt)
            value = v.GetInt();
        else if (v.IsLong)
            value = (int)v.GetLong();
        else if (v.IsDouble)
            value = (int)v.GetDouble();
        else if (v.IsString)
        {
            int i;
            float f;
            // A trimmed string is tried as an integer first, then as a float. The float is
            // truncated: "2.9" gives 2. Doubles are truncated the same way.
            if (int.TryParse(v.GetString().Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out i))
                value = i;
            else if (float.TryParse(v.GetString().Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out f))
                value = (int)f;
            else
                return false;
        }
        else
            return false;
        return true;
    }

    public static bool TryGetFloat(JsonData jd, string key, ref float value)
    {
        JsonData v;
        if (!TryGetValue(jd, key, out v))
            return false;
        if (v.IsDouble)
            value = (float)v.GetDouble();
        else if (v.IsInt)
            value = v.GetInt();
        else if (v.IsLong)
            value = v.GetLong();
        else if (v.IsString)
        {
            float f;
            // NumberStyles.Float allows no group separator, so "1,5" fails rather than reading as
            // 15 or 1.5.
            if (!float.TryParse(v.GetString().Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out f))
                return false;
            value = f;
        }
        else
            return false;
        return true;
    }

    public static bool TryGetStringArray(JsonData jd, string key, ref List<string> value, string separator)
    {
        string s = null;
        if (!TryGetString(jd, key, ref s))
            return false;
        var list = new List<string>();
        // Empty pieces are kept by Split, then trimmed and dropped: "a, ,b" with "," gives [a, b].
        // If no piece has any text, the call returns false.
        foreach (string item in s.Split(new string[] { separator }, StringSplitOptions.None))
        {
            string trimmed = item.Trim();
            if (trimmed.Length > 0)
                list.Add(trimmed);
        }
        if (list.Count == 0)
            return false;
        value = list;
        return true;
    }

    public static bool TryGetFloatArray(JsonData jd, string key, ref List<float> value, string separator)
    {
        List<string> items = null;
        if (!TryGetStringArray(jd, key, ref items, separator))
            return false;
        var list = new List<float>();
        foreach (string item in items)
        {
            float f;
            // A single item that isn't a float fails the whole call.
            if (!float.TryParse(item, NumberStyles.Float, CultureInfo.InvariantCulture, out f))
                return false;
            list.Add(f);
        }
        value = list;
        return true;
    }

    public static bool TryGetJsonData(JsonData jd, string key, ref IJsonWrapper value)
    {
        JsonData v;
        if (!TryGetValue(jd, key, out v))
            return false;
        value = v;
        return true;
    }

    public static void applyLayerRecursively(Transform t, int layer)
    {
        t.gameObject.layer = layer;
        // Enumerating a Transform visits its direct children, inactive ones included, so the
        // recursion reaches every descendant.
        foreach (Transform child in t)
        {
            applyLayerRecursively(child, layer);
        }
    }

    /// <summary>
    /// Static and never cleared, so each Text keeps its first format for as long as the class is
    /// loaded.
    /// </summary>
    static Dictionary<Text, string> textFormats = new Dictionary<Text, string>();

    // The Text keeps its first (translated) content as the format; each call fills it in again.
    public static void setTextFormatInTranslation(Text text, params object[] args)
    {
        string format;
        // The format must be cached, because after the first call text.text holds the filled-in
        // result rather than the format. If no translation is found, the term itself is used as
        // the format.
        if (!textFormats.TryGetValue(text, out format))
        {
            format = text.text;
            textFormats[text] = format;
        }
        text.text = string.Format(LocalizationManager.GetTranslationOrTerm(format), args);
    }
}
