/*
 * Holds one parsed JSON value as a tagged record whose type field says which value field is
 * meaningful, builds such trees from text and writes them back out. Parse reads from a
 * caller-owned position, advances it past the value it consumed and calls itself for object
 * members and array elements. It relies on helpers in JSON for strings, digits and whitespace, and
 * on a syntax error it returns null, which nested calls pass upward. Stringify walks the tree
 * recursively and uses the static JSON_level counter as the nesting depth for indentation. Each
 * value carries a refcount that starts at 1 and is adjusted by retain, release and the finalizer.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

public class JSONValue
{
    /// <summary>
    /// Selects which of the value fields below holds data; the others keep their defaults.
    /// </summary>
    public JSONType type;
    public string string_value;
    public bool bool_value;
    public double number_value;
    public List<JSONValue> array_value;
    public Dictionary<string, JSONValue> object_value;
    /// <summary>
    /// Starts at 1 in every constructor. retain and release only raise and lower it, and nothing in
    /// this class acts when it reaches zero.
    /// </summary>
    public int refcount;
    /// <summary>
    /// Set from callerName. Values parsed inside an object get their member key, array elements get
    /// the enclosing array's name, and a top-level value gets whatever its caller passed.
    /// </summary>
    public string rootName;

    /// <summary>
    /// Builds a null value. rootName stays null unless the caller sets it, as Parse does for the
    /// null literal.
    /// </summary>
    public JSONValue()
    {
        this.type = JSONType.JSONType_null;
        this.refcount = 1;
    }

    public JSONValue (string m_string_value, string callerName = null)
    {
        this.type = JSONType.JSONType_String;
        this.string_value = m_string_value;
        this.refcount = 1;
        this.rootName = callerName;
    }

    public JSONValue (bool m_bool_value, string callerName = null)
    {
        this.type = JSONType.JSONType_Bool;
        this.bool_value = m_bool_value;
        this.refcount = 1;
        this.rootName = callerName;
    }
   
    public JSONValue (double m_number_value, string callerName = null)
    {
        this.type = JSONType.JSONType_Number;
        this.number_value = m_number_value;
        this.refcount = 1;
        this.rootName = callerName;
    }

    public JSONValue (List<JSONValue> m_array_value, string callerName = null)
    {
        this.type = JSONType.JSONType_Array;
        this.array_value = m_array_value;
        this.refcount = 1;
        this.rootName = callerName;
    }

    public JSONValue (Dictionary<string, JSONValue> m_object_value, string callerName = null)
    {
        this.type = JSONType.JSONType_Object;
        this.object_value = m_object_value;
        this.refcount = 1;
        this.rootName = callerName;
    }


    /// <summary>
    /// Nesting depth used only by Stringify for indentation. It is static, so every instance and
    /// every Stringify call in progress shares it, and it stays balanced only because each call
    /// increments it on entry and decrements it before returning.
    /// </summary>
    private static int JSON_level = 0;
	
    public static bool simplejson_wcsnlen(string s, int pointer, int n)
    {
        return JSON.simplejson_wcsnlen (s, pointer, n);
    }

    /// <summary>
    /// Compares n characters of s starting at pointer with the start of needle using ordinal
    /// comparison, and returns 0 on a match. When the delegated length check fails it returns -1,
    /// so callers treat the text as a mismatch instead of reading past it.
    /// </summary>
    public static int JSON_STRNCMP(string s, int pointer, string needle, int n)
    {
        int cmp = -1;

        if ( !simplejson_wcsnlen( s, pointer, n ) )
        {
            return cmp;
        }
        else
        {
            cmp = string.CompareOrdinal(s, pointer, needle, 0, n);
        }

        return cmp;
    }

    /// <summary>
    /// Parses one value, choosing the branch by its first character or keyword, and leaves pointer
    /// just after it. It returns null on malformed input, and pointer may already have moved by
    /// then. callerName becomes the new value's rootName.
    /// </summary>
    public static JSONValue Parse(string data, ref int pointer, string callerName)
    {
        // String.
        if(data[pointer] == '\"'){
            // Skip the opening quote; ExtractString is then expected to consume through the
            // closing quote.
            pointer += 1;

            string out_string;

            if(!JSON.ExtractString(data, ref pointer, out out_string)){
                return null;
            }

            return new JSONValue(out_string, callerName);
        }

        // Boolean.
        else if(simplejson_wcsnlen( data, pointer, 4 ) && JSON_STRNCMP( data, pointer, "true", 4 ) == 0 ||
                simplejson_wcsnlen( data, pointer, 5 ) && JSON_STRNCMP( data, pointer, "false", 5 ) == 0 )
        {
            // && binds tighter than ||, so this branch is taken when either the 4-character true
            // literal or the 5-character false literal is present. The result is decided by
            // rechecking for true, and pointer moves past 4 or 5 characters to match.
            bool val = JSON_STRNCMP( data, pointer, "true", 4 ) == 0;

            pointer += (val ? 4 : 5);

            return new JSONValue(val, callerName);
        }

        // NULL.
        else if( simplejson_wcsnlen( data, pointer, 4 ) && JSON_STRNCMP( data, pointer, "null", 4 ) == 0)
        {
            pointer += 4;
            // The default constructor takes no name, so rootName is assigned afterwards.
            JSONValue result = new JSONValue();
            result.rootName = callerName;
            return result;
        }

        // Number.
        else if(data[pointer] == '-' || data[pointer] >= '0' && data[pointer] <= '9')
        {
            // The sign is stripped here and applied only after the fraction and exponent are
            // folded in. For example, "-2e-1" gives 2, then 0.2, then -0.2.
            bool negative = data[pointer] == '-';
            if(negative)
            {
                pointer += 1;
            }

            double value = 0;

            // int
            if(data[pointer] == '0')
            {
                // A leading zero is consumed before ParseInt reads any remaining integer digits.
                pointer += 1;
            }
            value = JSON.ParseInt(data, ref pointer);

            // frac
            if(data[pointer] == '.')
            {
                pointer += 1;
                // A decimal point must be followed by at least one digit, so "1." is rejected.
                if(data[pointer] < '0' || data[pointer] > '9')
                {
                    return null;
                }

                double frac_value = JSON.ParseDecimal(data, ref pointer);
                value += frac_value;
            }

            // exp
            if(data[pointer] == 'E' || data[pointer] == 'e')
            {
                pointer += 1; // skip E

                bool negative_exp = false;
                if(data[pointer] == '-' || data[pointer] == '+')
                {
                    negative_exp = data[pointer] == '-';
                    pointer += 1;
                }

                // At least one exponent digit is required after E and its optional sign.
                if(data[pointer] < '0' || data[pointer] > '9')
                {
                    return null;
                }

                double exp_value = JSON.ParseInt(data, ref pointer);

                // The exponent is applied by repeated multiplication or division by 10, once per
                // unit. "1.5e2" goes 1.5 → 15 → 150, and "5e-1" gives 0.5.
                int n = 0;
                while(n < exp_value)
                {
                    if(negative_exp){
                        value /= 10;
                    }
                    else{
                        value *= 10;
                    }
                    n++;
                }
            }

            if(negative){
                value *= -1;
            }

            return new JSONValue(value, callerName);
        }
        // Object
        else if(data[pointer] == '{')
        {
            // Members are read as key, colon, value and optional comma, repeating until a closing
            // brace. If the text ends first, the loop exits and the branch returns null.
            Dictionary<string, JSONValue> object_value = new Dictionary<string, JSONValue>();
            pointer += 1;

            while(pointer < data.Length)
            {
                if (!JSON.SkipWhitespace(data, ref pointer))
                {
                    return null;
                }

                // Handles "{}" and "{ }": a closing brace before any member ends the object at
                // once.
                if (object_value.Count == 0 && data[pointer] == '}')
                {
                    pointer += 1;
                    return new JSONValue(object_value, callerName);
                }

                // Steps over the character that opens the key, normally its quote, so
                // ExtractString starts on the key's first character.
                pointer += 1;


                string key;
                if(!JSON.ExtractString(data, ref pointer, out key))
                {
                    return null;
                }

                if (!JSON.SkipWhitespace(data, ref pointer))
                {
                    return null;
                }

                // The post-increment consumes the character whether or not it is the colon; on a
                // mismatch the whole parse returns null anyway.
                if(data[pointer++] != ':')
                { 
                    return null;
                }

                if (!JSON.SkipWhitespace(data, ref pointer))
                {
                    return null;
                }

                // The member's key is passed as callerName, so the child's rootName records where
                // it sits in this object.
                JSONValue value = JSONValue.Parse(data, ref pointer, key);

                if(value == null)
                {
                    return null;
                }
                // With a duplicate key the later value wins, and the earlier one is released
                // before it is replaced.
                if(object_value.ContainsKey(key))
                {
                    object_value[key].release();
                }
                object_value[key] = value;

                if (!JSON.SkipWhitespace(data, ref pointer))
                {
                    return null;
                }

                // The comma is optional, and after it, or without it, a closing brace ends the
                // object. So both {"a":1,} and members separated only by whitespace are accepted;
                // otherwise the loop reads the next key.
                if(data[pointer] == ',')
                {
                    pointer += 1;
                }

                if (!JSON.SkipWhitespace(data, ref pointer))
                {
                    return null;
                }

                if(data[pointer] == '}')
                {
                    pointer += 1;
                    return new JSONValue (object_value, callerName);
                }
            }

            return null;
        }
        // Array
        else if(data[pointer] == '[')
        {
            // Same loop shape as the object branch, but elements have no keys, so each inherits
            // the array's own callerName as its rootName.
            List<JSONValue> array_value = new List<JSONValue>();
            pointer += 1;

            while(pointer < data.Length)
            {
                if (!JSON.SkipWhitespace(data, ref pointer))
                {
                    return null;
                }

                if (array_value.Count == 0 && data[pointer] == ']')
                {
                    pointer += 1;
                    return new JSONValue (array_value, callerName);
                }

                JSONValue value = JSONValue.Parse(data, ref pointer, callerName);

                if(value == null)
                {
                    return null;
                }
                array_value.Add(value);

                if (!JSON.SkipWhitespace(data, ref pointer))
                {
                    return null;
                }

                // As with objects, the comma is optional and a trailing comma before ] is
                // accepted.
                if(data[pointer] == ',')
                {
                    pointer += 1;
                }

                if (!JSON.SkipWhitespace(data, ref pointer))
                {
                    return null;
                }

                if(data[pointer] == ']')
                {
                    pointer += 1;
                    return new JSONValue (array_value, callerName);
                }
            }
            return null;
        }

        // Any other leading character, including whitespace, does not start a value; callers skip
        // whitespace before calling.
        return null;
    }
	
	
	//
	// INSTANCE PART
	//

    ~JSONValue()
    {
        // Runs when the garbage collector finalizes this value and lowers each direct child's
        // refcount; the children themselves are not freed here.
        if(type == JSONType.JSONType_Array)
        {
            foreach(JSONValue item in array_value)
            {
                item.release();
            }
        }
        else if(type == JSONType.JSONType_Object)
        {
            foreach(KeyValuePair<string, JSONValue> entry in object_value)
            {
                entry.Value.release();
            }
        }
    }

    public bool Isnull()
    {
        return type == JSONType.JSONType_null;
    }

    public bool IsString()
    {
        return type == JSONType.JSONType_String;
    }

    public bool IsBool()
    {
        return type == JSONType.JSONType_Bool;
    }

    public bool IsNumber()
    {
        return type == JSONType.JSONType_Number;
    }

    public bool IsArray()
    {
        return type == JSONType.JSONType_Array;
    }

    public bool IsObject()
    {
        return type == JSONType.JSONType_Object;
    }

    /// <summary>
    /// The As accessors return the matching field without checking type. Calling the wrong one
    /// yields whatever that field holds, which is its default unless it was set directly.
    /// </summary>
    public string AsString()
    {
        return this.string_value;
    }

    public bool AsBool()
    {
        return this.bool_value;
    }

    public double AsNumber()
    {
        return this.number_value;
    }

    public List<JSONValue> AsArray()
    {
        return this.array_value;
    }

    public Dictionary<string, JSONValue> AsObject()
    {
        return this.object_value;
    }

    //
    // Serialization
    //

    public string Stringify()
    {
        // Entering a value raises the depth. Object braces are indented by (depth - 1) * 2 spaces
        // and their members by depth * 2.
        JSON_level++;

        string stringified = string.Empty;

        switch(type)
        {
        case JSONType.JSONType_null:
            stringified = "null";
            break;
        case JSONType.JSONType_String:
            stringified = StringifyString(string_value);
            break;
        case JSONType.JSONType_Bool:
            stringified = bool_value ? "true" : "false";
            break;
        case JSONType.JSONType_Number:
            // JSON has no literals for infinity or NaN, so these are written as null. Other
            // numbers use the invariant culture so the decimal separator is always a dot.
            if(double.IsInfinity(number_value) || double.IsNaN(number_value))
                stringified = "null";
            else
                stringified = number_value.ToString(CultureInfo.InvariantCulture);
            break;
        // Arrays are written on one line with commas and no spaces; j counts down so that no comma
        // follows the last element.
        case JSONType.JSONType_Array:
            stringified = "[";
            int j = array_value.Count;
            foreach (JSONValue val in array_value)
            {	
                stringified += val.Stringify();
                if(--j > 0)
                    stringified += ",";
            }
            stringified += "]";
            break;
        case JSONType.JSONType_Object:
            // Each object starts on a new line. A top-level object with member a = 1 is at depth 1
            // and becomes \n{\n  "a": 1\n}, and a nested object value is indented two more spaces
            // per level.
            stringified = "\n" + new string(' ', (JSON_level - 1) * 2) + "{\n";
            int i = object_value.Count;
            foreach (KeyValuePair<string, JSONValue> pair in object_value)
            {	
                stringified += new string(' ', JSON_level * 2) ;
                stringified += this.StringifyString(pair.Key);
                stringified += ": ";
                stringified += pair.Value.Stringify();
                JSONValue value = pair.Value;
                // Members are separated by a comma and a newline, plus an extra blank line after a
                // member whose value is an object.
                if(--i > 0)
                {
                    stringified += ",\n";
                    if(value.IsObject())
                        stringified += "\n";
                }
            }
            stringified += "\n" + new string(' ', (JSON_level - 1) * 2) + "}";
            break;
        }

        JSON_level--;

        return stringified;
    }
	
	
    public string StringifyString(string str)
    {
        string result = "\"";
        foreach(char c in str)
        {
            if(c == '"' || c == '\\' || c == '/'){
                result += '\\';
                result += c;
            }
            else if(c == '\b'){
                result += "\\b";
            }
            else if(c == '\f'){
                result += "\\f";
            }
            else if(c == '\n'){
                result += "\\n";
            }
            else if(c == '\r'){
                result += "\\r";
            }
            else if(c == '\t'){
                result += "\\t";
            }
            else if(c < 32){
                result += "\\u";

                char n;
                n = c;
                for(int i=0; i<4; i++)
                {
                    int digit = (n >> 4*3) & 0xf;
                    if(digit >= 0 && digit <= 9)
                        result += (char) ('0' + digit);
                    else if(digit >= 10 && digit <= 15)
                        result += (char) ('A' + digit - 10);
                    n <<= 4;
                }
            }
            else{
                result += c;
            }

        }
        result += "\"";
        return result;
    }
	
	
	
	
    //
    // Reference-Countingg
    //

    public void release()
    {
        if(this == null )
        {
            return;
        }

        // Only decrements the counter; nothing here frees the value.
        refcount--;
    }

    public JSONValue retain()
    {
        if(this == null)
            return null;

        // Returns this so that a retain can be chained into an assignment.
        refcount++;
        return this;
    }



	
};
