/// <summary>
/// Five region identifiers numbered zero to four, America first.
/// </summary>
public enum region_id
{
	America,
	Africa,
	Europe,
	Australia,
	Asia
}
