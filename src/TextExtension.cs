/*
 * Extension methods that push TextViewSetting presets onto TextView, UILabel and UIInput. Each
 * records the chosen enum on the view where it has a field for it, then resolves that enum through
 * TextViewSetting into the concrete colour, font, size or effect values.
 */
using App.View.Common;

/// <summary>
/// Applies the fonts, sizes, colours and effects that TextViewSetting names to a TextView.
/// </summary>
public static class TextExtension
{
    public static TextView SetText(this TextView view, string text)
    {
        view.text = text;
        // Returns the view so calls can be chained.
        return view;
    }

    public static void SetText(this UIInput input, string text)
    {
        input.value = text;
    }

    public static void SetTextColor(this TextView view, TextViewSetting.FontColor fontColor)
    {
        view.fontColor = fontColor;
        view.color = TextViewSetting.GetFontColor(fontColor);
    }

    public static void SetTextColor(this UILabel label, TextViewSetting.FontColor fontColor)
    {
        label.color = TextViewSetting.GetFontColor(fontColor);
    }

    public static void SetFont(this TextView view, TextViewSetting.FontName fontName, TextViewSetting.FontSize fontSize)
    {
        view.fontName = fontName;
        view.fontSizeType = fontSize;
        // A font asset that is not a UnityEngine.Font leaves trueTypeFont null.
        view.trueTypeFont = TextViewSetting.GetFont(fontName) as UnityEngine.Font;
        view.fontSize = TextViewSetting.GetFontSize(fontSize);
    }

    /// <summary>
    /// A preset with no entry in the setting leaves the effect as it is.
    /// </summary>
    public static void SetEffectPreset(this TextView view, TextViewSetting.EffectPreset preset)
    {
        // The preset is recorded even when the setting has no entry for it.
        view.effectPreset = preset;
        TextViewSetting.EffectPresetSetting setting = TextViewSetting.GetEffectPreset(preset);
        if (setting == null)
        {
            return;
        }
        view.effectStyle = setting.effect;
        view.effectColor = TextViewSetting.GetEffectColor(setting.effectColor);
        view.outlineDistance = setting.outlineDistance;
        view.shadowDistance = setting.shadowDistance;
    }
}
