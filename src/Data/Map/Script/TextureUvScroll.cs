/*
 * Scrolls the textures of every renderer under this object. Start gathers the renderers' materials
 * once, then each frame adds scrollSpeed times frame time to an offset kept across frames and
 * writes it to both texture slots.
 */
using UnityEngine;

namespace Data.Map.Script
{
    public class TextureUvScroll : MonoBehaviour
    {
        public float scrollSpeed = -0.0005F;
        public bool scrollToX = true;
        private float _offset;

        private Material[] materials;

        // Use this for initialization
        void Start()
        {
            var renders = gameObject.GetComponentsInChildren<Renderer>();
            materials = System.Array.ConvertAll(renders, (r) => r.material);
        }

        // Update is called once per frame
        void Update()
        {
            foreach (var material in materials)
            {
                if (material != null)
                {
                    _offset += scrollSpeed * Time.deltaTime;

                    // scrollToX picks whether the offset moves along U or V; the other axis stays
                    // zero.
                    Vector2 offset = scrollToX ? new Vector2(_offset, 0) : new Vector2(0, _offset);
                    material.SetTextureOffset("_Texture", offset);
                    material.SetTextureOffset("_MainTex", offset);
                }
            }
        }
    }
}
