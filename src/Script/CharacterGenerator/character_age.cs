/// <summary>
/// Two age groups; child is the zero default value.
/// </summary>
public enum character_age
{
	child,
	adult
}
