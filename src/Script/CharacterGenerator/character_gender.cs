public enum character_gender
{
	male,
	female
}
