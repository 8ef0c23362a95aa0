/// <summary>
/// Lists actor sprite sizes: Small, plus an INVALID value.
/// </summary>
public enum eActorSpriteSize
{
    Small,
    INVALID
}
