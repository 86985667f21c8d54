/*
 * Stores a snapshot of six rim-light shader parameters, so they can be saved as an asset and
 * reapplied. Create reads the colours and intensities from a material by shader property name.
 * ApplyParameterToMaterial writes them back through helpers that skip any property the target
 * material lacks, so it also works on materials that expose only some of them.
 */
using UnityEngine;

namespace App.View.Common
{
    /// <summary>
    /// リムライトシェーダ用の、パラメータを保存しておくScriptableObject
    /// </summary>
    public class RimlightParameterObject : ScriptableObject
    {
        [SerializeField]
        private Color addColor;

        [SerializeField]
        private Color ambColor;

        [SerializeField]
        private Color rimRColor;

        [SerializeField]
        private float rimRIntensity;

        [SerializeField]
        private Color rimLColor;

        [SerializeField]
        private float rimLIntensity;

        /// <summary>
        /// マテリアルからインスタンスを作る
        /// </summary>
        /// <param name="material"></param>
        /// <returns></returns>
        public static RimlightParameterObject Create(Material material)
        {

            RimlightParameterObject obj = ScriptableObject.CreateInstance<RimlightParameterObject>();

            // These property names must match the ones used in ApplyParameterToMaterial, so that
            // Create followed by Apply carries the values over unchanged.
            obj.addColor = material.GetColor("_Add_Color");
            obj.ambColor = material.GetColor("_Amb_Color");
            obj.rimRColor = material.GetColor("_rimR_Color");
            obj.rimLColor = material.GetColor("_rimL_Color");
            obj.rimRIntensity = material.GetFloat("_rimR_Intensity");
            obj.rimLIntensity = material.GetFloat("_rimL_Intensity");

            return obj;
        }

        /// <summary>
        /// インスタンスの情報を、マテリアルにセットする
        /// </summary>
        /// <param name="material"></param>
        public void ApplyParameterToMaterial(ref Material material)
        {
            _copyColor(material, addColor, "_Add_Color");
            _copyColor(material, ambColor, "_Amb_Color");
            _copyColor(material, rimRColor, "_rimR_Color");
            _copyColor(material, rimLColor, "_rimL_Color");

            _copyFloat(material, rimRIntensity, "_rimR_Intensity");
            _copyFloat(material, rimLIntensity, "_rimL_Intensity");
        }

        private void _copyColor(Material target, Color color, string propName)
        {
            // A missing property is skipped quietly; for example, a material without _rimL_Color
            // still gets its other five values.
            if (target.HasProperty(propName))
            {
                target.SetColor(propName, color);
            }
        }

        private void _copyFloat(Material target, float value, string propName)
        {
            if (target.HasProperty(propName))
            {
                target.SetFloat(propName, value);
            }
        }
    }
}
