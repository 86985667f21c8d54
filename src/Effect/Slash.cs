/*
 * Draws a sweeping arc blade as a runtime mesh. Start builds the fixed layout with MakeMesh, and
 * Update moves the vertices along the angle, width and colour curves through UpdateMesh. The mesh
 * is a strip of split + 2 cross-sections, each made of an inner vertex raised by width, an outer
 * vertex on the plane and an inner vertex lowered by width. Time is held back by startTime,
 * sampled at most fps times a second, and handed to AnimeEndMode after animeTime. In Kill mode the
 * object registers with a parent ReuseManager, which switches it back on when the effect is
 * reused.
 */
using UnityEngine;

namespace Effect
{
	public class Slash : MonoBehaviour {

        public enum Mode
        {
            Kill,
            Stop,
            Loop
        }
        public Mode EndMode;

        //common
        public float animeTime = 1.0f;
        public int fps = 30;
        public float startTime;
        public Material material;
        public float radius_Out = 1.0f;
        public float radius_In = 0.5f;
        public float width = 0.5f;
        public AnimationCurve widthCurve = new AnimationCurve(new Keyframe(0,0), new Keyframe(1,1));
        public int split = 3;
        public AnimationCurve startAngle = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 360));
        public AnimationCurve endAngle = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 360));
        public Vector2 uv_TopLeft = new Vector2(0,0);
        public Vector2 uv_dimensions = new Vector2(1,1);

        public bool color;
        public AnimationCurve r = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 1));
        public AnimationCurve g = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 1));
        public AnimationCurve b = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 1));
        public AnimationCurve a = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 1));

        //gradient color
        public bool gradient;
        public Gradient gradientColor;

        private MeshFilter mf;
        private MeshRenderer mr;
        private Mesh mesh;

        private Vector3[] vertices;
        private int[] triangles;
        private Vector2[] uvs;
        private Color[] rgb;

        private int segment;
        private int vtxCount;
        private float uvX_temp;
        private float startRadian;
        private float endRadian;
        private float timetemp;
        private float thisTime;
        private float graphTime;
        private float updateTime;
        private float startTimeTemp;
        private bool stopFlg;

        private void Start()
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

            startTimeTemp = startTime;
            // Minimum seconds between mesh updates; fps 30 gives about 0.033. With fps 0 the
            // interval is infinite, so the mesh never updates.
            updateTime = 1.0f / fps;

            mf = this.gameObject.GetComponent<MeshFilter>();
            if (!this.mf) this.mf = this.gameObject.AddComponent<MeshFilter>();

            mr = this.gameObject.GetComponent<MeshRenderer>();
            if (!this.mr) this.mr = this.gameObject.AddComponent<MeshRenderer>();
            this.mr.sharedMaterial = material;

            this.mesh = new Mesh();

            MakeMesh();
        }

        private void Update()
        {
            if (stopFlg) return;

            timetemp += Time.deltaTime;
            thisTime += Time.deltaTime;

            // timetemp is cleared only after a mesh update, so it keeps growing during the start
            // delay, and the first frame after the delay updates at once.
            if (timetemp < updateTime) return;
            if (thisTime < startTimeTemp) return;


            // Normalised progress: 0 when the start delay ends, 1 after animeTime more seconds.
            graphTime = (thisTime - startTimeTemp) / animeTime;

            // The end mode runs before UpdateMesh, so this frame draws the wrapped time in Loop
            // (1.2 becomes 0.2) or the final curve values at 1 in Stop and Kill.
            if (1 < graphTime)
            {
                AnimeEndMode();
            }


            UpdateMesh();

            timetemp = 0;
        }

        private void UpdateMesh()
        {
            float start = startAngle.Evaluate(graphTime) / 360;
            float end = endAngle.Evaluate(graphTime) / 360;

            startRadian = start * Mathf.PI * 2;
            // Angle between neighbouring cross-sections: the section spacing uvX_temp scaled by
            // the swept fraction. Example: split 3 gives uvX_temp 0.25; start 0 and end 180 give
            // 0.25 * 2π * 0.5 = π/4, so the five sections sit at 0, 45, 90, 135 and 180 degrees.
            float rot = uvX_temp * Mathf.PI * 2;
            rot *= (end - start);

            vertices = new Vector3[vtxCount];
            for (int i = 0; i < segment; ++i)
            {
                int ii = i * 3;
                // Sine feeds x and cosine feeds y, so angle 0 points along +y and positive angles
                // turn toward +x.
                float sin = Mathf.Sin(i * rot + startRadian);
                float cos = Mathf.Cos(i * rot + startRadian);
                float outPosX = sin * radius_Out;
                float outPosY = cos * radius_Out;
                float inPosX = sin * radius_In;
                float inPosY = cos * radius_In;
                float uvX = i * uvX_temp;
                // The width curve is sampled by position along the strip, 0 at the first section
                // and 1 at the last, not by time.
                float newWidth = width * widthCurve.Evaluate(uvX);

                //s1
                vertices[ii] = new Vector3(inPosX, inPosY, newWidth);
                //s2
                vertices[ii + 1] = new Vector3(outPosX, outPosY, 0);
                //s3
                vertices[ii + 2] = new Vector3(inPosX, inPosY, -newWidth);
            }

            // All vertices share one colour for the current progress. Colours are written only
            // when color is set.
            if (color)
            {
                //vert color
                rgb = new Color[vtxCount];
                if (gradient)
                {
                    rgb = System.Array.ConvertAll(rgb, (col) => (gradientColor.Evaluate(graphTime)));
                }
                else
                {
                    rgb = System.Array.ConvertAll(rgb, (col) => (new Color(r.Evaluate(graphTime), g.Evaluate(graphTime), b.Evaluate(graphTime), a.Evaluate(graphTime))));
                }
                mesh.colors = rgb;
            }

            mesh.vertices = vertices;
        }

        private void MakeMesh()
        {
            // Example: split 3 gives 5 sections, 15 vertices and a UV step of 0.25.
            segment = split + 2;
            vtxCount = segment * 3;
            uvX_temp = 1.0f / (split + 1);

            // Every vertex starts at zero, so nothing is visible until the first UpdateMesh.
            vertices = new Vector3[vtxCount];
            uvs = new Vector2[vtxCount];

            for (int i = 0; i < segment; ++i)
            {
                int ii = i * 3;
                float uvX = (i * uvX_temp);
                uvX = uvX * uv_dimensions.x + uv_TopLeft.x;
                // The inner vertices take the top edge of the UV rectangle and the outer vertex
                // takes its bottom edge. u runs across the rectangle from the first section to the
                // last.
                float uvY = 1.0f - uv_TopLeft.y;

                //s1
                uvs[ii] = new Vector3(uvX, uvY);
                //s2
                uvs[ii + 1] = new Vector3(uvX, uvY - uv_dimensions.y);
                //s3
                uvs[ii + 2] = new Vector3(uvX, uvY);
            }

            //triangles array
            int triNum = (split + 1) * 4;
            // Each gap between sections gets four triangles. Two join the raised inner vertex and
            // the outer vertex of section j to those of the next section (j + 3, j + 4), and two
            // join the outer and lowered inner vertices. Split 3 gives 16 triangles and 48
            // indices.
            triangles = new int[triNum * 3];

            for (int i = 0; i < split + 1; ++i)
            {
                int ii = i * 12;
                int j = i * 3;
                //1
                triangles[ii] = j;
                triangles[ii + 1] = j + 1;
                triangles[ii + 2] = j + 4;
                //2
                triangles[ii + 3] = j + 1;
                triangles[ii + 4] = j + 2;
                triangles[ii + 5] = j + 4;
                //3
                triangles[ii + 6] = j;
                triangles[ii + 7] = j + 4;
                triangles[ii + 8] = j + 3;
                //4
                triangles[ii + 9] = j + 2;
                triangles[ii + 10] = j + 5;
                triangles[ii + 11] = j + 4;
            }

            mesh.vertices = vertices;
            mesh.triangles = triangles;
            mesh.uv = uvs;
            mf.sharedMesh = mesh;
        }

        private void AnimeEndMode()
        {
            switch (EndMode)
            {
                case Mode.Loop:
                    // Clearing startTimeTemp means the start delay applies only to the first pass.
                    // OnDisable restores it for the next use.
                    thisTime = 0;
                    startTimeTemp = 0;
                    graphTime -= 1;
                    break;
                case Mode.Stop:
                    stopFlg = true;
                    graphTime = 1;
                    break;
                case Mode.Kill:
                    this.gameObject.SetActive(false);
                    graphTime = 1;
                    break;
            }
        }

        private void OnDisable()
        {
            // Resets the clock so an object turned back on, for example by ReuseManager, plays
            // again from its start delay.
            stopFlg = false;
            thisTime = 0;
            startTimeTemp = startTime;
        }

        private void OnDestroy()
        {
            // This script creates the mesh, so it destroys it here.
            if (mesh != null)
            {
                Destroy(mesh);
            }
        }
    }
}
