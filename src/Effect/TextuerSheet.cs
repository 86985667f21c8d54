/*
 * Plays a flipbook from a grid of pos.x columns by pos.y rows by rewriting the UVs of the mesh
 * held by a MeshModifiManager on the same object. Start keeps the mesh's original UVs and maps
 * them into one cell. Update waits startTime, picks the cell from frameOverTime and remaps
 * whenever the frame number changes, then hands over to AnimeEndMode after animeTime. With anime
 * off, the fixed sheetFrame is shown instead. In Kill mode the object registers with a parent
 * ReuseManager, which switches it on again when the effect is reused.
 */
using UnityEngine;

namespace Effect
{
	public class TextuerSheet : MonoBehaviour {

        public enum Mode
        {
            Loop,
            Stop,
            Kill
        }

        public float startTime;
        public Mode EndMode;

        public bool anime = true;
        public Vector2 pos = new Vector2(1, 1);
    
        public float animeTime = 1.0f;
        public AnimationCurve frameOverTime = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));

        private float ThisTime = 0;
        private float GraphTime;
        private float sTime;
        private int pos_xy;
        private float sheet;
        private float sheet_x;
        private float sheet_y;

        private Vector2[] uvs_temp;
        private Vector2[] uvs;
        private Mesh mesh;
        private int i;
        private int t;
        private int tTemp;
        private int x;
        private int y;
        private int ThisFrame;
        private bool stopFlg;

        public int sheetFrame;
        private bool meshDestroy;

        public MeshModifiManager meshModifiManager;

        void Start()
        {
            if (EndMode == Mode.Kill)
            {
                var reuseMng = this.gameObject.GetComponentInParent<ReuseManager>();

                if (reuseMng != null)
                {
                    if (!reuseMng.reuseObjects.Contains(this.gameObject))
                    {
                        reuseMng.reuseObjects.Add(this.gameObject);
                    }
                }
            }

            sTime = startTime;
            pos_xy = (int)(pos.x * pos.y);

            sheet_x = 1 / pos.x;
            sheet_y = 1 / pos.y;
            y = (int)pos.y - 1;


            meshModifiManager = this.gameObject.GetComponent<MeshModifiManager>();
            if (this.meshModifiManager == null) this.meshModifiManager = this.gameObject.AddComponent<MeshModifiManager>();

            mesh = meshModifiManager.mesh;

            // uvs_temp keeps the untouched UVs, so every remap starts from the original layout
            // instead of compounding on the previous cell.
            uvs_temp = mesh.uv;
            uvs = mesh.uv;

            ThisFrame = (int)(pos_xy * frameOverTime.Evaluate(0));
            // sheetFrame counts from 1.
            if (!anime) ThisFrame = sheetFrame - 1;

            x = ThisFrame % (int)pos.x;
            // Frame 0 is the top-left cell, and frames run left to right, then down. Example: a 4
            // x 2 grid and frame 5 give x = 1 and y = 1 - 1 = 0, so u becomes u * 0.25 + 0.25 and
            // v becomes v * 0.5.
            y = ((int)pos.y - 1) - ThisFrame / (int)pos.x;

            uvs = System.Array.ConvertAll(uvs_temp, (uv) => new Vector2(uv.x * sheet_x + (sheet_x * x), uv.y * sheet_y + (sheet_y * y)));
            mesh.uv = uvs;

            sheet = 1 / (float)pos_xy;
            i = 0;
        }

        private void Update()
        {
            if (!anime || stopFlg) return;

            if (sTime <= 0)
            {
                ThisTime += Time.deltaTime;
                GraphTime = (ThisTime) / animeTime;


                // UVs are rewritten only when the sampled frame differs from the one shown, or
                // once the time runs past animeTime.
                if (ThisFrame != (int)(pos_xy * frameOverTime.Evaluate(GraphTime)) || ThisTime > animeTime)
                {
                    ThisFrame = (int)(pos_xy * frameOverTime.Evaluate(GraphTime));

                    if (ThisTime > animeTime)
                    {
                        AnimeEndMode();
                        return;
                    }
                    else
                    {
                        x = ThisFrame % (int)pos.x;
                        y = ((int)pos.y - 1) - ThisFrame / (int)pos.x;


                        uvs = System.Array.ConvertAll(uvs_temp, (uv) => new Vector2(uv.x * sheet_x + (sheet_x * x), uv.y * sheet_y + (sheet_y * y)));
                        mesh.uv = uvs;
                    }

                }
            }
            else
            {
                sTime -= Time.deltaTime;
            }
        }

        private void AnimeEndMode()
        {
            switch (EndMode)
            {
                case Mode.Loop:
                    // Only the clock restarts; the start delay does not repeat until OnDisable
                    // resets sTime.
                    ThisTime = 0;
                    break;
                case Mode.Stop:
                    stopFlg = true;
                    break;
                case Mode.Kill:
                    this.gameObject.SetActive(false);
                    break;
            }
        }

        private void OnDisable()
        {
            stopFlg = false;
            ThisTime = 0;
            sTime = startTime;
        }
    }
}
