/// <summary>
/// Three sort keys, ByGameObject 0, ById 1 and ByCreationTime 2, so ByGameObject is the default.
/// </summary>
public enum SortMode
{
    ByGameObject,
    ById,
    ByCreationTime
}
