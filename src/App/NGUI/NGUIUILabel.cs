/*
 * Rebuilds NGUI label geometry with its own outline pass. After printing the text glyphs in the
 * tinted color, it appends shadow and outline copies of vertex ranges. The outline adds four
 * diagonal passes, plus four axis passes when either outline distance is 2 or more; Outline8 here
 * is a shadow pass followed by that outline.
 */
using BattleServer.Shared.UnityWrap;
using UnityEngine;

namespace App.NGUI
{
    /// <summary>
    /// NGUIのUILabelを元に、アウトラインの描画を拡張したラベル。
    /// </summary>
    public class NGUIUILabel : UILabel
    {
        public override void OnFill(
            BetterList<Vector3> verts,
            BetterList<Vector2> uvs,
            BetterList<Color32> cols
        )
        {
            if (!IsValid)
            {
                return;
            }

            // offset marks where this label's glyph vertices begin; each effect copies the range
            // from offset to the current end.
            int offset = verts.size;
            Color col = color;
            col.a = finalAlpha;

            if (MFont != null && MFont.premultipliedAlphaShader)
            {
                col = NGUITools.ApplyPMA(col);
            }

            if (QualitySettings.activeColorSpace == ColorSpace.Linear)
            {
                // In linear color space each channel is raised to the power 2.2, e.g. 0.5 becomes
                // about 0.218.
                col.r = Mathf.Pow(col.r, 2.2f);
                col.g = Mathf.Pow(col.g, 2.2f);
                col.b = Mathf.Pow(col.b, 2.2f);
            }

            string processedText = this.processedText;
            int start = verts.size;

            UpdateNGUIText();
            {
                NGUIText.tint = col;
                NGUIText.Print(processedText, verts, uvs, cols);
            }
            // Clears the shared NGUIText bitmap font after printing.
            NGUIText.bitmapFont = null;

            Vector2 pos = ApplyOffset(verts, start);

            // Packed-font shaders skip all effects and the onPostFill callback.
            if (MFont != null && MFont.packedFontShader)
            {
                return;
            }

            switch (effectStyle)
            {
                case Effect.None:
                    break;
                case Effect.Shadow:
                    {
                        int end = verts.size;
                        float x = shadowDistance.x;
                        float y = shadowDistance.y;
                        // The y distance is negated, so a positive shadowDistance.y puts the
                        // shadow below the text.
                        ApplyShadow(verts, uvs, cols, offset, end, x, -y);
                    }
                    break;
                case Effect.Outline:
                    {
                        int end = verts.size;
                        ApplyOutline(verts, uvs, cols, offset, end);
                    }
                    break;
                case Effect.Outline8:
                    {
                        int end = verts.size;
                        float x = shadowDistance.x;
                        float y = shadowDistance.y;
                        ApplyShadow(verts, uvs, cols, offset, end, x, -y);
                        // The outline covers only the vertices the shadow pass appended, and
                        // onPostFill then gets this moved offset.
                        offset = end;
                        end = verts.size;
                        ApplyOutline(verts, uvs, cols, offset, end);
                    }
                    break;
            }
            if (onPostFill != null)
            {
                onPostFill(this, offset, verts, uvs, cols);
            }
        }

        // 斜め4方向にアウトラインを描き、距離が2以上なら上下左右の4方向も追加する
        private void ApplyOutline(
            BetterList<Vector3> verts,
            BetterList<Vector2> uvs,
            BetterList<Color32> cols,
            int start,
            int end
        )
        {
            // Each pass takes the block the previous pass appended as its range, so the passes
            // chain instead of all copying the original glyphs.
            float x = outlineDistance.x;
            float y = outlineDistance.y;

            ApplyShadow(verts, uvs, cols, start, end, x, -y);
            start = end;
            end = verts.size;
            ApplyShadow(verts, uvs, cols, start, end, -x, y);
            start = end;
            end = verts.size;
            ApplyShadow(verts, uvs, cols, start, end, x, y);
            start = end;
            end = verts.size;
            ApplyShadow(verts, uvs, cols, start, end, -x, -y);

            // With both distances under 2, e.g. (1, 1), only the four diagonal passes run; (2, 1)
            // adds the four axis passes.
            if (x < 2f && y < 2f)
            {
                return;
            }
            start = end;
            end = verts.size;
            ApplyShadow(verts, uvs, cols, start, end, 0f, y);
            start = end;
            end = verts.size;
            ApplyShadow(verts, uvs, cols, start, end, 0f, -y);
            start = end;
            end = verts.size;
            ApplyShadow(verts, uvs, cols, start, end, x, 0f);
            start = end;
            end = verts.size;
            ApplyShadow(verts, uvs, cols, start, end, -x, 0f);
        }
    }
}
