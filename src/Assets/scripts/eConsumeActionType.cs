/// <summary>
/// Kinds of consume action, with invalid as the zero default value.
/// </summary>
public enum eConsumeActionType
{
    invalid,
    normal,
    waiting,
    overeating,
    overrecycling
}
