/*
 * Component holding one boolean flag for a part, true by default.
 */
using UnityEngine;

namespace App.View.Common
{
    /// 武器、アクセサリ以外のパーツ
    public class NoAttachedMaterialPart : MonoBehaviour
    {
        public bool isNoAttachedMaterial = true;
    }
}
