/// <summary>
/// A goal's progress. SDGManager restores locked, seen and completed from the saved values -1, 100
/// and 1000.
/// </summary>
public enum sdg_state
{
	locked,
	inprogress,
	seen,
	completed
}
