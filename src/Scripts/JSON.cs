/*
 * Loads JSON configuration text from Unity Resources, preprocesses it and parses it into a
 * JSONValue tree, with static helpers for reading typed values back out. The JSON class holds
 * low-level scanners that share one convention: a string plus a ref pointer that each call
 * advances past what it consumed. JSONFile.Load reads the text through LoadContent, which strips
 * //-- comments, runs #define/#ifdef/#else/#endif blocks and expands #include lines (recursively,
 * through LoadContent again). Load then parses the result, optionally merging it over a parent
 * file named by a leading #inherit line. Preprocessor defines live in one static dictionary shared
 * by every JSONFile, so a #define in one file affects files loaded later.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Globalization;
using UnityEngine;

/// <summary>
/// The private constructor keeps this class from being instantiated, so every member is used
/// statically.
/// </summary>
public class JSON
{
    private JSON()
    {
    }
       
    /// <summary>
    /// Returns true when at least n characters remain from pointer onward; a null or empty string
    /// always gives false. For example, with s of length 10 and pointer 6, n = 5 fails because only
    /// 4 characters remain.
    /// </summary>
    static public bool simplejson_wcsnlen(string s, int pointer, int n)
    {
        return !(String.IsNullOrEmpty(s) || s.Length-pointer < n);
    }

    /// <summary>
    /// Returns null when the input is only whitespace, when the value itself fails to parse, or
    /// when anything other than whitespace follows the value. On success, pointer ends at the end
    /// of the string.
    /// </summary>
    static public JSONValue Parse(string data, ref int pointer)
    {
        if (!SkipWhitespace(data, ref pointer))
            return null;

        JSONValue value = JSONValue.Parse(data, ref pointer, "root");
        if (value == null)
            return null;

        // A true result here means a non-whitespace character follows the value, so trailing
        // content rejects the whole document.
        if (SkipWhitespace(data, ref pointer))
            return null;

        return value;
    }

    static public string Stringify(JSONValue value)
    {
        // A null value stringifies to an empty string rather than throwing.
        return value != null ? value.Stringify() : string.Empty;
    }

    /// <summary>
    /// Only space, tab, CR and LF count as whitespace. The return value says whether any characters
    /// remain, so callers can tell end of input from more content.
    /// </summary>
    static public bool SkipWhitespace(string data, ref int pointer)
    {

        while (pointer < data.Length && (data[pointer] == ' ' || data[pointer] == '\t' || data[pointer] == '\r' || data[pointer] == '\n'))
        {
            ++pointer;
        }
        return pointer < data.Length;
    }

    static public bool ExtractString(string data, ref int pointer, out string str)
    {
        str = string.Empty;

        while (pointer < data.Length)
        {
            Char wc = data[pointer];

            if (wc == '\\')
            {
                // A backslash as the last character of the input cannot start a valid escape.
                if (++pointer >= data.Length) return false;
                switch (data[pointer])
                {
                    case '\"':
                        wc = '\"';
                        break;
                    case '\\':  
                        wc = '\\';
                        break;
                    case '/':   
                        wc = '/';
                        break;
                    case 'b':   
                        wc = '\b';
                        break;
                    case 'f':   
                        wc = '\f';
                        break;
                    case 'n':   
                        wc = '\n';
                        break;
                    case 'r':  
                        wc = '\r';
                        break;
                    case 't':   
                        wc = '\t';
                        break;
                    case 'u':  
                        // The check needs five characters from the 'u': the 'u' itself plus four
                        // hex digits.
                        if (!simplejson_wcsnlen(data, pointer, 5))
                            return false;

                        wc = '\0';

                        for (int i = 0; i < 4; ++i)
                        {
                            ++pointer;
                            // Each hex digit shifts the previous ones up by four bits, so digits
                            // 0,0,1,F build 0x0, 0x0, 0x1 and then 0x1F.
                            wc <<= 4;
                            if (data[pointer] >= '0' && data[pointer] <= '9')
                                wc |= (char) (data[pointer] - '0');
                            else if (data[pointer] >= 'A' && data[pointer] <= 'F')
                                wc |= (char) (10 + (data[pointer] - 'A'));
                            else if (data[pointer] >= 'a' && data[pointer] <= 'f')
                                wc |= (char) (10 + (data[pointer] - 'a'));
                            else
                                return false;
                        }
                        break;
                    default:
                        return false;
                }
            }
            else if (wc=='"')
            {
                ++pointer;
                return true;
            }

            // After an escape, pointer rests on the escape's last character, so this increment
            // moves past the whole sequence.
            str += wc;
            ++pointer;
        }

        // Reached only when the input ends before a closing quote.
        return false;
    }

    /// <summary>
    /// Reads an unsigned integer in one of three forms, chosen by the character at pointer. With
    /// 'x'/'X' it reads hex digits (x1F gives 31), with 'b'/'B' binary digits (b101 gives 5), and
    /// otherwise decimal digits (42 gives 42). A prefix letter with no digits after it gives 0. The
    /// result is a double, so values beyond the long range keep growing with floating-point
    /// rounding instead of wrapping.
    /// </summary>
    static public double ParseInt(string data, ref int pointer)
    {
        double int_part = 0;

        int_part = 0;
        if (data[pointer] == 'x' || data[pointer] == 'X')
        {
            ++pointer;
            bool digit = false;
            bool alpha_low = false;
            bool alpha_high = false;

            // Short-circuiting means alpha_low is only re-evaluated when digit is false, and
            // alpha_high only when both are false. The subtraction below therefore checks digit
            // first and then alpha_low, which is always current in that branch.
            while ((digit = (data[pointer] >= '0' && data[pointer] <= '9')) || (alpha_low = (data[pointer] >= 'a' && data[pointer] <= 'f')) || (alpha_high = (data[pointer] >= 'A' && data[pointer] <= 'F')))
            {
                int_part *= 16;
                int_part += (data[pointer++] - (digit ? '0' : (alpha_low ? ('a' - 10) : ('A' - 10))));
            }
        }
        else if (data[pointer] == 'b' || data[pointer] == 'B')
        {
            ++pointer;
            while (data[pointer] >= '0' && data[pointer] <= '1')
            {
                int_part *= 2;
                int_part += (data[pointer++] - '0');
            }
        }
        else
        {
            while (data[pointer] >= '0' && data[pointer] <= '9')
            {
                int_part *= 10;
                int_part += (data[pointer++] - '0');
            }
        }

        return int_part;
    }

    /// <summary>
    /// Treats the digits at pointer as a fraction: "25" gives 0.2 + 0.05 = 0.25. It stops at the
    /// first non-digit or at end of input, and returns 0 when no digit is present.
    /// </summary>
    static public double ParseDecimal(string data, ref int pointer)
    {
        double decimal_part = 0;
        double decimal_mul = 0.1;
        while (pointer < data.Length && (data[pointer] >= '0' && data[pointer] <= '9'))
        {
            int digit = (data[pointer++] - '0');
            decimal_part += digit * decimal_mul;
            decimal_mul *= 0.1;
        }
        return decimal_part;
    }
}

/*
 * JSONFile
 */

class JSONFile
{
    /// <summary>
    /// Bit values (1, 2, 4, 8) that can be combined with OR into the int flags parameter of Write.
    /// </summary>
    public enum eFlags
    {
        JSF_NONE = 0,
        JSF_CLOSINGZERO = 1,
        JSF_COMPRESS = 2,
        JSF_HIGHCOMPRESS = 4,
        JSF_ENCODE = 8
    }
    /// <summary>
    /// Text from this marker to the end of its line is removed before parsing, including inside
    /// quoted strings.
    /// </summary>
    private const string commentkey = "//--";
    /// <summary>
    /// The legacy spelling is rewritten to includekey before includes are scanned, so both forms
    /// work.
    /// </summary>
    private const string includekey_old = "$include";
    private const string includekey = "#include";
    /// <summary>
    /// The trailing space in these two keys means a directive must be followed by a space to be
    /// recognised.
    /// </summary>
    private const string ifdefkey = "#ifdef ";
    private const string ifndefkey = "#ifndef ";
    private const string elsekey = "#else";
    private const string endifkey = "#endif";
    private const string definekey = "#define";
    private const string undefkey = "#undef";
    /// <summary>
    /// After #include, "define:NAME" inserts the value of the define NAME as text, and
    /// "definefile:NAME" loads the file whose path is that value.
    /// </summary>
    private const string includedefinekey = "define:";
    private const string includedefinefilekey = "definefile:";

    /// <summary>
    /// Starts with an empty object as data, so Get returns an empty dictionary rather than null.
    /// </summary>
    public JSONFile()
    {
        initVars();
        Clean();
    }
    /// <summary>
    /// Unlike the default constructor, this one leaves data null until Load succeeds.
    /// </summary>
    public JSONFile(string filename, bool loadonconstruct)
    {
        initVars();
        SetFileName(filename);
        if (loadonconstruct)
        {
            Load();
        }
    }
    void dummy()
    {
        bool q = true;
        changed &= q;
        callbackregistered &= q;
    }
    public void SetFileName(string filename)
    {
        file_name = filename;
    }
    /// <summary>
    /// Gives the root object's members; null before any successful load, or after a failed one.
    /// </summary>
    public Dictionary<string, JSONValue> Get()
    {
        return (data != null) ? data.object_value : null;
    }
    public JSONValue GetV()
    {
        return data;
    }
    public string GetFileName()
    {
        return file_name;
    }
    /// <summary>
    /// The FLOAT helpers read a comma-separated string such as "1.5,2" into the vector's components
    /// in order (x = 1.5, y = 2). Components without a matching part keep their current values.
    /// Parsing uses the invariant culture, so '.' is the decimal separator, and float.Parse throws
    /// on a part that is not a number. These helpers accept only string values; a numeric field is
    /// ignored.
    /// </summary>
    static public void JSON_GETPARAM_FLOAT2_FIELD(Dictionary<string, JSONValue> objname, string fieldname, ref Vector2 varname) { if (objname != null) { if (objname.ContainsKey(fieldname) && objname[fieldname].IsString()) { string[] strparmvals = objname[fieldname].string_value.Split(','); if (strparmvals.Length >= 1) { varname.x = float.Parse(strparmvals[0], CultureInfo.InvariantCulture); } if (strparmvals.Length >= 2) { varname.y = float.Parse(strparmvals[1], CultureInfo.InvariantCulture); } } } }
    static public void JSON_GETPARAM_FLOAT3_FIELD(Dictionary<string, JSONValue> objname, string fieldname, ref Vector3 varname) { if (objname != null) { if (objname.ContainsKey(fieldname) && objname[fieldname].IsString()) { string[] strparmvals = objname[fieldname].string_value.Split(','); if (strparmvals.Length >= 1) { varname.x = float.Parse(strparmvals[0], CultureInfo.InvariantCulture); } if (strparmvals.Length >= 2) { varname.y = float.Parse(strparmvals[1], CultureInfo.InvariantCulture); } if (strparmvals.Length >= 3) { varname.z = float.Parse(strparmvals[2], CultureInfo.InvariantCulture); } } } }
    static public void JSON_GETPARAM_FLOAT4_FIELD(Dictionary<string, JSONValue> objname, string fieldname, ref Vector4 varname) { if (objname != null) { if (objname.ContainsKey(fieldname) && objname[fieldname].IsString()) { string[] strparmvals = objname[fieldname].string_value.Split(','); if (strparmvals.Length >= 1) { varname.x = float.Parse(strparmvals[0], CultureInfo.InvariantCulture); } if (strparmvals.Length >= 2) { varname.y = float.Parse(strparmvals[1], CultureInfo.InvariantCulture); } if (strparmvals.Length >= 3) { varname.z = float.Parse(strparmvals[2], CultureInfo.InvariantCulture); } if (strparmvals.Length >= 4) { varname.w = float.Parse(strparmvals[3], CultureInfo.InvariantCulture); } } } }
    /// <summary>
    /// Any nonzero number reads as true. As with all these helpers, the target is left unchanged
    /// when the dictionary is null, the key is missing or the value has the wrong type.
    /// </summary>
    static public void JSON_GETPARAM_NUM_FIELD(Dictionary<string, JSONValue> objname, string fieldname, ref bool varname) { if (objname != null) { if (objname.ContainsKey(fieldname) && objname[fieldname].IsNumber()) { varname = (objname[fieldname].number_value != 0); } } }
    static public void JSON_GETPARAM_NUM_FIELD(Dictionary<string, JSONValue> objname, string fieldname, ref float varname) { if (objname != null) { if (objname.ContainsKey(fieldname) && objname[fieldname].IsNumber()) { varname = (float)objname[fieldname].number_value; } } }
    /// <summary>
    /// The cast truncates toward zero, so 3.9 becomes 3 and -3.9 becomes -3.
    /// </summary>
    static public void JSON_GETPARAM_NUM_FIELD(Dictionary<string, JSONValue> objname, string fieldname, ref int varname) { if (objname != null) { if (objname.ContainsKey(fieldname) && objname[fieldname].IsNumber()) { varname = (int)objname[fieldname].number_value; } } }
    static public void JSON_GETPARAM_NUM_FIELD(Dictionary<string, JSONValue> objname, string fieldname, ref uint varname) { if (objname != null) { if (objname.ContainsKey(fieldname) && objname[fieldname].IsNumber()) { varname = (uint)objname[fieldname].number_value; } } }
    /// <summary>
    /// Only string values are copied; a number under this key leaves varname untouched.
    /// </summary>
    static public void JSON_GETPARAM_STRING_FIELD(Dictionary<string, JSONValue> objname, string fieldname, ref string varname) { if (objname != null) { if (objname.ContainsKey(fieldname) && objname[fieldname].IsString()) { varname = objname[fieldname].string_value; } } }


    private string file_name;
    private JSONValue data;
    private bool changed;
    private bool callbackregistered;

    /// <summary>
    /// Shared by all JSONFile instances and static helpers; names are stored lowercased by the
    /// preprocessor paths.
    /// </summary>
    static private Dictionary<string, string> preprocessordefines = new Dictionary<string, string>();
    /// <summary>
    /// Set once the built-in define has been seeded. undefAllPreprocessVars does not reset it, so
    /// the seed is not re-added after a clear.
    /// </summary>
    static private bool preprocessorinitialised = false;

    private void initVars()
    {
        data = null;
        changed = false;
        callbackregistered = false;
    }
    ~JSONFile()
    {
        if (data != null)
            data.release();
        UnregisterCallback();
    }
    /// <summary>
    /// Releases the current tree and replaces it with an empty object.
    /// </summary>
    public void Clean()
    {
        if (data != null)
            data.release();
        data = new JSONValue(new Dictionary<string, JSONValue>(), null);
    }

    private void UnregisterCallback()
    {
    }
    /// <summary>
    /// Marks the JSONFile passed as userdata, not this instance, as changed.
    /// </summary>
    private void filechangecallback(String fname, object userdata)
    {
        JSONFile user = (JSONFile)userdata;
        if (user != null)
            user.changed = true;
    }
    private string decompress(string buff, int size)
    {
        if (size > 8)
        {
            if (buff.ToString().Substring(0, 4) == 1297040295.ToString())
            {
                int i = 0;
                i /= i;
            }
        }
        return string.Empty;
    }
    /// <summary>
    /// Seeds the shared defines with "android" = "1" the first time any file is preprocessed.
    /// </summary>
    private void initpreprocessor() {
        if (preprocessorinitialised) return;
        preprocessorinitialised = true;

        definePreprocessVar("android",1 );
    }
    /// <summary>
    /// Decides an #ifdef/#ifndef line by checking whether its second space- or tab-separated token,
    /// lowercased, is defined; the value of the define is ignored. With fewer than two tokens,
    /// #ifdef evaluates false and #ifndef true.
    /// </summary>
    private bool preprocesseval(string expression, bool ifdef)
    {
        initpreprocessor();
        List<String> tokens = new List<String>(expression.Split(' ', '\t'));
        if (tokens.Count < 2) return !ifdef;

        bool var_defined = ifdefPreprocessVar(tokens[1].ToLower());
        if (ifdef) return var_defined;
        return !var_defined;
    }
    /// <summary>
    /// Copies the active lines from index ln onward into target, each followed by "\n", and returns
    /// the index just past the #endif that closes the current block (or lines.Count). condition
    /// tells whether lines are currently emitted. A true condition at an #ifdef recurses, and the
    /// recursive call consumes the whole nested block. nested counts blocks opened while inactive,
    /// so their #else and #endif lines don't toggle or close this level. Example: with a undefined,
    /// the lines #ifdef a, x, #else, y, #endif, z produce "y\nz\n".
    /// </summary>
    private int preprocess(List<String> lines, int ln, bool condition, ref string target)
    {
        if (target == null) target = string.Empty;
        bool ifdef;
        bool define;
        int nested = 0;
        while (ln < lines.Count)
        {
            String thisln = lines[ln++];
            // #define and #undef take effect only in active regions and are never copied to the
            // output; the symbol is lowercased to match preprocesseval.
            if (condition) {
                if ((define = thisln.StartsWith(definekey)) || thisln.StartsWith(undefkey))
                {
                    List<String> preproc_sym = new List<String>(thisln.Split(' ', '\t'));
                    if (preproc_sym.Count > 1)
                    {
                        if (define)
                        {
                            definePreprocessVar(preproc_sym[1].ToLower(), 1U);
                        }
                        else undefPreprocessVar(preproc_sym[1].ToLower());
                    }
                    continue;
                }
            }

            // Only an #else belonging to this level flips emission; one inside a skipped nested
            // block is ignored.
            if (nested == 0 && thisln.StartsWith(elsekey))
            {
                condition = !condition;
            }
            else if ((ifdef = thisln.StartsWith(ifdefkey)) || thisln.StartsWith(ifndefkey))
            {
                // In an inactive region the nested block is not evaluated, only counted, so its
                // #endif can be matched below.
                if (condition)
                    ln = preprocess(lines, ln, preprocesseval(thisln, ifdef), ref target);
                else ++nested;
            }
            else if (thisln.StartsWith(endifkey))
            {
                // An #endif with no skipped block open closes this level. At the top-level call, a
                // stray #endif ends processing and drops the remaining lines.
                if (--nested < 0)
                    return ln;
            }
            else if (condition) target = target + thisln + "\n";
        }
        return ln;
    }
    /// <summary>
    /// Reads a text asset into buff and returns false only when the asset is not found. Included
    /// files go through this same method, so they get the same comment stripping, preprocessing and
    /// include expansion before being spliced in.
    /// </summary>
    private bool LoadContent(string filename, ref string buff)
    {
        buff = string.Empty;
        // Resources paths are given without the extension, so "cfg/game.json" is looked up as
        // "cfg/game".
        TextAsset txtasset = Resources.Load<TextAsset>(Path.GetDirectoryName(filename) + "/" + Path.GetFileNameWithoutExtension(filename));
        if (txtasset)
        {
            watchFile(filename);
            int size = txtasset.text.Length;
            buff = txtasset.text;
            // Drops a leading byte-order mark so it does not reach the parser as a stray
            // character.
            if (buff.Length >= 1 && buff[0] == '\uFEFF')
                buff = buff.Substring(1);
            string tmpbuff = decompress(buff, size);
            if (tmpbuff.Length != 0) buff = tmpbuff;

            int pos = 0;
            // pos is not advanced: the removed text started at pos, so the next search resumes at
            // the following text.
            while ((pos = buff.IndexOf(commentkey, pos)) != -1)
            {
                int d = buff.IndexOf("\r", pos);
                if (d == -1) d = buff.IndexOf("\n", pos);
                if (d == -1) d = buff.Length;
                buff = buff.Remove(pos, d - pos);
            }
            // The line-based preprocessor runs only when a directive-like substring appears, which
            // avoids splitting and rejoining files without directives.
            if (buff.IndexOf("#if") != -1 || buff.IndexOf("#def") != -1 || buff.IndexOf(undefkey) != -1)
            {
                // Splitting on CRLF or LF and rejoining with "\n" leaves the preprocessed text
                // with LF line endings only.
                List<String> lines = new List<String>(buff.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None));
                buff = string.Empty;
                preprocess(lines, 0, true, ref buff);
            }
            pos = 0;
            buff = buff.Replace(includekey_old, includekey);
            // Each directive runs to the end of its line. Quotes are removed and the rest is
            // trimmed, so #include "a.json" and #include a.json name the same file.
            while ((pos = buff.IndexOf(includekey, pos)) != -1)
            {
                int d = buff.IndexOf("\r", pos);
                if (d == -1) d = buff.IndexOf("\n", pos);
                if (d == -1) d = buff.Length;
                if (d == -1) d = buff.Length;
                string filename_inc = buff.Substring(pos + includekey.Length, (d - pos - includekey.Length));
                filename_inc = filename_inc.Replace("\"", string.Empty);
                filename_inc = filename_inc.Replace("'", string.Empty);
                filename_inc = filename_inc.Trim();
                string new_content = string.Empty;
                // A define that is missing gives null from getPreprocessVar, and a failed nested
                // load leaves new_content empty; either way the directive line is removed.
                if (filename_inc.StartsWith(includedefinefilekey))
                {
                    LoadContent(getPreprocessVar(filename_inc.Substring(includedefinefilekey.Length)), ref new_content);
                }
                else if (filename_inc.StartsWith(includedefinekey)) new_content = getPreprocessVar(filename_inc.Substring(includedefinekey.Length));
                else LoadContent(filename_inc, ref new_content);
                // Replace substitutes every occurrence of this exact directive text, so duplicate
                // include lines are all expanded in a single pass.
                buff = buff.Replace(buff.Substring(pos, (d - pos)), new_content);
            }
            // Success reflects only whether the top-level asset was found, not whether its
            // includes loaded.
            return true;
        }
        return false;
    }
    /// <summary>
    /// Makes a deep copy with no parent, recursing into arrays and objects. Null elements stay
    /// null, and a value of an unhandled type copies as null.
    /// </summary>
    private JSONValue cloneJSON(JSONValue source)
    {
        if (source == null) return null;
        JSONValue target = null;
        switch (source.type)
        {
            case JSONType.JSONType_null: target = new JSONValue(); break;
            case JSONType.JSONType_String: target = new JSONValue(source.string_value, null); break;
            case JSONType.JSONType_Bool: target = new JSONValue(source.bool_value, null); break;
            case JSONType.JSONType_Number: target = new JSONValue(source.number_value, null); break;
            case JSONType.JSONType_Array:
                target = new JSONValue(new List<JSONValue>(), null);
                foreach (JSONValue value in source.array_value)
                {
                    target.array_value.Add(cloneJSON(value));
                }
                break;
            case JSONType.JSONType_Object:
                target = new JSONValue(new Dictionary<string, JSONValue>(), null);
                foreach (KeyValuePair<string, JSONValue> pair in source.object_value)
                {
                    target.object_value[pair.Key] = cloneJSON(pair.Value);
                }
                break;
            default: break;
        }
        return target;
    }
    /// <summary>
    /// Merges source into target and returns the result, which the caller stores. Objects merge key
    /// by key and arrays index by index, recursively. Any other combination lets source replace
    /// target. Example: target {"a":1,"b":[1,2]} merged with source {"b":[5],"c":true} gives
    /// {"a":1,"b":[5,2],"c":true}.
    /// </summary>
    private JSONValue mergeJSON(JSONValue source, ref JSONValue target)
    {
        if (source == null) return target;
        bool use_source = true;
        if (source.type == JSONType.JSONType_Object)
        {
            var source_obj = source.object_value;
            JSONValue override_val;
            source_obj.TryGetValue("_override", out override_val);
            if (target != null && target.IsObject())
            {
                // A nonzero numeric "_override" key makes the source object replace the target
                // object outright, after the marker key is removed. Example: target {"a":1} and
                // source {"_override":1,"b":2} give {"b":2}.
                if (override_val != null && override_val.IsNumber() && override_val.number_value != 0)
                {
                    override_val.release();
                    source_obj.Remove("_override");
                }
                else
                {
                    use_source = false;
                    foreach (KeyValuePair<string, JSONValue> pair1 in source_obj)
                    {
                        JSONValue target_obj;
                        target.object_value.TryGetValue(pair1.Key, out target_obj);
                        // A key missing from target yields a null target_obj, so the recursive
                        // call adopts the source value as is.
                        target.object_value[pair1.Key] = mergeJSON(pair1.Value, ref target_obj);
                    }
                }
            }
        }
        else if (source.type == JSONType.JSONType_Array)
        {
            var source_arr = source.array_value;
            if (target != null && target.IsArray())
            {
                // An array whose first element is the string "_override" replaces the target array
                // outright once the marker is stripped: ["_override",5] over [1,2] gives [5].
                if (source_arr.Count > 0 && source_arr[0] != null && source_arr[0].IsString() && source_arr[0].string_value == "_override")
                {
                    // strip out override token
                    source_arr[0].release();
                    source_arr.RemoveAt(0);
                }
                else
                {
                    // incrementally merge
                    use_source = false;
                    List<JSONValue> target_arr = target.array_value;
                    target_arr.Capacity = Mathf.Max(target_arr.Count, source_arr.Count);
                    for (int ix = 0; ix < source_arr.Count; ++ix)
                    {                        
                        // When source is longer, the target grows with nulls that the recursive
                        // merge then fills with the source elements.
                        if (ix >= target_arr.Count) target_arr.Add(null);
                        var target_obj = target_arr[ix];
                        target_arr[ix] = mergeJSON(source_arr[ix], ref target_obj);
                    }
                }
            }
        }
        // When source is adopted, the old target is released and the ref target is repointed, so
        // the caller's reference (or the parent slot) now holds the source node.
        if (use_source)
        {
            if (target != null) target.release();
            target = source;
            source.refcount++; // working directly with source, increase reference, otherwise will be deleted by caller.
        }
        return target;
    }
    /// <summary>
    /// Reloads from file_name and returns true only if the text was found and parsed. It resets the
    /// changed flag either way, and leaves data null on failure.
    /// </summary>
    public bool Load()
    {
        UnregisterCallback();
        if (String.IsNullOrEmpty(file_name)) return false;
        if (data != null) data.release();
        initVars();

        string buff = string.Empty;
        bool res = LoadContent(file_name, ref buff);
        if (res)
        {
            int pointer = 0;
            buff = buff.Trim();
            // A first line "#inherit path" (8 characters for the keyword) names a parent file. The
            // parent is parsed first, and the rest of this file is merged over it with mergeJSON.
            if (buff.Length > 8 && buff.StartsWith("#inherit"))
            {
                string firstline = buff.Split('\r', '\n')[0];
                // The +1 skips one line-break character; with CRLF the remaining LF is whitespace
                // and is skipped by the parser.
                buff = buff.Substring(firstline.Length+1);
                firstline = firstline.Substring(8).Trim();
                string parentbuff = string.Empty;
                bool parentres = LoadContent(firstline, ref parentbuff);
                if (parentres)
                {
                    pointer = 0;
                    data = JSON.Parse(parentbuff, ref pointer);
                    if (data != null)
                    {
                        pointer = 0;
                        var childdata = JSON.Parse(buff, ref pointer);
                        if (childdata != null)
                        {
                            mergeJSON(childdata, ref data);
                            childdata.release();
                        }
                    }
                }
            }
            pointer = 0;
            // Parses the whole buffer when there is no #inherit line or the parent failed to load
            // or parse. If the parent parsed but the child did not, data keeps the parent alone.
            if (data==null) data = JSON.Parse(buff, ref pointer);

            if (data == null) res = false;
        }
        changed = false;
        return res;
    }
    private bool Load(string filename)
    {
        SetFileName(filename);
        return Load();
    }
    private void Write(int flags)
    {
        Debug.LogFormat("JSONFile.Write() is not yet implemented!");
    }

    public void watchFile(String fname)
    {
    }
    private bool checkNewVersion()
    {
        return false;
    }

    /// <summary>
    /// Always produces a non-null list. A single string becomes a one-element list, an array keeps
    /// only its string elements in order, and null or any other type gives an empty list.
    /// </summary>
    static public void readArrayStr(JSONValue jsarrayv, out List<string> target)
    {
        target = new List<string>();

        if (jsarrayv == null) return;
        List<JSONValue> jsarray = null;
        if (jsarrayv != null && jsarrayv.IsString())
        {
            target.Add(jsarrayv.string_value);
            return;
        }
        else if (jsarrayv == null || !jsarrayv.IsArray()) return;


        jsarray = jsarrayv.array_value;
        for (var ix = 0; ix < jsarray.Count; ++ix)
        {
            var val = jsarray[ix];
            if (val != null && val.IsString())
            {
                target.Add(val.string_value);
            }
        }
    }
    /// <summary>
    /// A null dictionary, a missing key or a null value all give an empty list.
    /// </summary>
    static public void readArrayStr(Dictionary<string, JSONValue> jso, string key, out List<string> target, bool forceclear)
    {
        target = new List<string>();
        if (jso == null) return;
        if (!jso.ContainsKey(key))
        {
            return;
        }
        JSONValue jsv = jso[key];
        if (forceclear || jsv != null)
            readArrayStr(jsv, out target);
    }
    /// <summary>
    /// Same rules as readArrayStr, but for numbers: each is narrowed to float, and non-number array
    /// elements are skipped.
    /// </summary>
    static public void readArrayNum(JSONValue jsarrayv, out List<float> target)
    {
        target = new List<float>();
        if (jsarrayv == null) return;
        List<JSONValue> jsarray = null;
        if (jsarrayv != null && jsarrayv.IsNumber())
        {
            target.Add((float)jsarrayv.number_value);
            return;
        }
        else if (jsarrayv == null || !jsarrayv.IsArray()) return;


        jsarray = jsarrayv.array_value;
        for (var ix = 0; ix < jsarray.Count; ++ix)
        {
            var val = jsarray[ix];
            if (val != null && val.IsNumber())
            {
                target.Add((float)val.number_value);
            }
        }
    }
    static public void readArrayNum(Dictionary<string, JSONValue> jso, string key, out List<float> target, bool forceclear)
    {
        target = new List<float>();
        if (jso == null) return;
        if (!jso.ContainsKey(key))
        {
            return;
        }
        JSONValue jsv = jso[key];
        if (forceclear || jsv != null)
            readArrayNum(jsv, out target);
    }
    /// <summary>
    /// Walks a '/'-separated path where each segment is an object key or, on an array, a decimal
    /// index. For example, "items/2/name" returns the name member of the third element of items. It
    /// returns null for a missing key, an index out of range, or a scalar reached before the path
    /// ends.
    /// </summary>
    static public JSONValue getValue(JSONValue jsv, string path)
    {
        if (jsv == null) return null;
        List<string> pwlk = new List<string>(path.Split('/'));
        JSONValue rv = jsv;
        for (int i = 0; i < pwlk.Count; i++)
        {
            if (rv == null) return null;
            if (rv.IsObject())
            {
                if (!rv.object_value.ContainsKey(pwlk[i])) return null;
                if (i == pwlk.Count - 1)
                {
                    return rv.object_value[pwlk[i]];
                }
                else rv = rv.object_value[pwlk[i]];
            }
            else if (rv.IsArray())
            {
                // int.Parse throws on a segment that is not an integer, so a non-numeric segment
                // on an array raises an exception rather than returning null.
                int ix = int.Parse(pwlk[i]);
                if (ix < 0 || ix >= rv.array_value.Count) return null;
                if (i == pwlk.Count - 1)
                {
                    return rv.array_value[ix];
                }
                else rv = rv.array_value[ix];
            }
            else
            {
                return null;
            }
        }
        return null;
    }
    /// <summary>
    /// no_null replaces a missing or non-string value with the empty string, but a null jsv still
    /// returns null. getBool and getNumber follow the same pattern with false and 0.
    /// </summary>
    static public string getString(JSONValue jsv, string path, bool no_null)
    {
        if (jsv == null) return null;

        var jsvq = getValue(jsv, path);
        if (jsvq != null && jsvq.IsString()) return jsvq.string_value;

        return no_null ? string.Empty : null;
    }
    static public bool? getBool(JSONValue jsv, string path, bool no_null)
    {
        if (jsv == null) return null;

        var jsvq = getValue(jsv, path);
        if (jsvq != null && jsvq.IsBool()) return jsvq.bool_value;

        return no_null ? false : (bool?)null;
    }
    static public double? getNumber(JSONValue jsv, string path, bool no_null)
    {
        if (jsv == null) return null;

        var jsvq = getValue(jsv, path);
        if (jsvq != null && jsvq.IsNumber()) return jsvq.number_value;

        return no_null ? 0 : (double?)null;
    }
    static public Dictionary<string, JSONValue> getObject(JSONValue jsv, string path)
    {
        if (jsv == null) return null;

        var jsvq = getValue(jsv, path);
        if (jsvq != null && jsvq.IsObject()) return jsvq.object_value;

        return null;
    }
    static public List<JSONValue> getArray(JSONValue jsv, string path)
    {
        if (jsv == null) return null;

        var jsvq = getValue(jsv, path);
        if (jsvq != null && jsvq.IsArray()) return jsvq.array_value;

        return null;
    }
    /// <summary>
    /// Adds or overwrites a define in the shared dictionary and logs each call. Names are stored as
    /// given, while the preprocessor paths lowercase them first.
    /// </summary>
    static public void definePreprocessVar(string variable, string value)
    {
        Debug.LogFormat("DEFINING {0} to {1}", variable, value);
        preprocessordefines[variable] = value;
    }
    /// <summary>
    /// Stores the number as its decimal text, so 1 becomes "1" for define: includes.
    /// </summary>
    static public void definePreprocessVar(string variable, UInt32 value)
    {
        definePreprocessVar(variable, value.ToString());
    }
    static public void undefPreprocessVar(string variable)
    {
        Debug.LogFormat("UNDEFINING {0}", variable);
        if (preprocessordefines.ContainsKey(variable)) preprocessordefines.Remove(variable);
    }
    /// <summary>
    /// Presence alone counts, so a define whose value is "0" is still defined.
    /// </summary>
    static public bool ifdefPreprocessVar(string variable)
    {
        return preprocessordefines.ContainsKey(variable);
    }
    /// <summary>
    /// TryGetValue sets rv to null on a miss, so an undefined name yields null, not the empty
    /// string.
    /// </summary>
    static public string getPreprocessVar(string variable)
    {
        string rv = string.Empty;
        preprocessordefines.TryGetValue(variable, out rv);
        return rv;
    }
    /// <summary>
    /// This also removes the seeded "android" define, which is not added back because the
    /// initialised flag stays set.
    /// </summary>
    static public void undefAllPreprocessVars()
    {
        preprocessordefines.Clear();
    }
}
