/// <summary>
/// Sprite helpers, and widget sizes and fills that can tween to their new value.
/// </summary>
public static class TextureExtension
{
    public static void SetSprite(this UISprite sprite, string spriteName)
    {
        sprite.spriteName = spriteName;
    }

    public static int GetWidth(this UIWidget widget)
    {
        return widget.width;
    }

    public static int GetHeight(this UIWidget widget)
    {
        return widget.height;
    }

    /// <summary>
    /// Tweens the width to <paramref name="width"/> over <paramref name="duration"/> seconds, or sets it
    /// at once without animation.
    /// </summary>
    public static void SetWidth(this UIWidget widget, int width, float duration, bool animation)
    {
        if (animation)
        {
            Holoville.HOTween.HOTween.To(widget, duration, "width", width);
            return;
        }
        widget.width = width;
    }

    public static void SetHeight(this UIWidget widget, int height, float duration, bool animation)
    {
        if (animation)
        {
            Holoville.HOTween.HOTween.To(widget, duration, "height", height);
            return;
        }
        widget.height = height;
    }

    public static void SetFillAmount(this UISprite sprite, float fillAmount, float duration, bool animation)
    {
        if (animation)
        {
            Holoville.HOTween.HOTween.To(sprite, duration, "fillAmount", fillAmount);
            return;
        }
        sprite.fillAmount = fillAmount;
    }
}
