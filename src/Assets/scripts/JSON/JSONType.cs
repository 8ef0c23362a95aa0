/// <summary>
/// Names the kinds of value a JSON node can hold.
/// </summary>
public enum JSONType
{
    JSONType_null,
    JSONType_String,
    JSONType_Bool,
    JSONType_Number,
    JSONType_Array,
    JSONType_Object
}
