/// <summary>
/// Four race values; caucasian is the zero default value.
/// </summary>
public enum character_race
{
	caucasian,
	african,
	asian,
	latino
}
