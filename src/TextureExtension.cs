/// <summary>
/// Sprite helpers.
/// </summary>
public static class TextureExtension
{
    public static void SetSprite(this UISprite sprite, string spriteName)
    {
        sprite.spriteName = spriteName;
    }
}
