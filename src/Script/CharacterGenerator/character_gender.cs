/// <summary>
/// Two genders; female is the zero default value.
/// </summary>
public enum character_gender
{
	female,
	male
}
