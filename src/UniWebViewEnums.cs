/// <summary>
/// Orientation and edge enums, where Portrait and None are the zero default of each type.
/// </summary>
public enum UniWebViewOrientation
{
    Portrait,
    LandScape
}

public enum UniWebViewTransitionEdge
{
    None,
    Top,
    Left,
    Bottom,
    Right
}
