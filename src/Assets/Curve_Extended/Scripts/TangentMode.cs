namespace CurveExtended
{
    /// <summary>
    /// Tangent mode of one side of a keyframe, as kept in two bits of Keyframe.m_TangentMode.
    /// </summary>
    public enum TangentMode
    {
        Editable = 0,
        Smooth = 1,
        Linear = 2,
        Stepped = Linear | Smooth,
    }
}
