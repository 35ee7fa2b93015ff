#pragma warning disable 1591

/// <summary>
/// The two horizontal flip directions: right to left, or left to right.
/// </summary>
public enum FlipMode
{
    RightToLeft,
    LeftToRight
}
