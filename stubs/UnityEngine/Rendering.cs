// Stands in for the Unity engine's rendering, physics and audio types: plain holders that keep the values set;
// nothing is drawn, simulated or played.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Texture2D keeps its pixels in a Color array of width × height that GetPixel and SetPixel
	/// read and write. Material keeps every property in one dictionary, keyed by name, by "#" plus
	/// an id, or by name plus "#offset" or "#scale". A value set by name is therefore not found by
	/// id. Camera projections come from its transform, its field of view or orthographic size, its
	/// aspect and the Screen size.
	/// </summary>
	public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
	public enum TextureWrapMode { Repeat = 0, Clamp = 1 }
	public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, DXT1 = 10, DXT5 = 12, RGBA4444 = 13, BGRA32 = 14, ETC_RGB4 = 34, ETC2_RGBA8 = 47 }
	public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7, RGB565 = 4, ARGB4444 = 5 }
	public enum RenderTextureReadWrite { Default = 0, Linear = 1, sRGB = 2 }
	public enum SpriteMeshType { FullRect = 0, Tight = 1 }
	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
		public TextureWrapMode wrapMode { get; set; }
		public int anisoLevel { get; set; }
		public float mipMapBias { get; set; }
	}

	public class Texture2D : Texture
	{
		Color[] pixels;
		public TextureFormat format { get; private set; }
		public int mipmapCount { get { return 1; } }
		internal Texture2D() : this(0, 0) { }
		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height, format, mipmap, false) { }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap, bool linear)
		{
			this.width = width;
			this.height = height;
			this.format = format;
			name = "";
			pixels = new Color[Math.Max(0, width * height)];
		}
		/// <summary>
		/// Each read builds a new 4×4 white texture, where Unity returns one shared built-in
		/// texture.
		/// </summary>
		public static Texture2D whiteTexture { get { var t = new Texture2D(4, 4); t.SetPixels(System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Repeat(Color.white, 16))); return t; } }
		public static Texture2D blackTexture { get { return new Texture2D(4, 4); } }
		public Color GetPixel(int x, int y)
		{
			// Out-of-range coordinates are clamped to the edge whatever wrapMode says, where Unity
			// repeats them under Repeat; an empty texture gives Color.clear.
			if (pixels.Length == 0) return Color.clear;
			x = Mathf.Clamp(x, 0, width - 1);
			y = Mathf.Clamp(y, 0, height - 1);
			return pixels[y * width + x];
		}
		/// <summary>
		/// Takes the nearest pixel with no blending, unlike Unity's four-pixel interpolation; u =
		/// 0.5 on a 4-wide texture reads x = 2.
		/// </summary>
		public Color GetPixelBilinear(float u, float v) { return GetPixel((int)(u * width), (int)(v * height)); }
		public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = color; }
		public Color[] GetPixels() { return (Color[])pixels.Clone(); }
		public Color32[] GetPixels32() { return System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(pixels, c => (Color32)c)); }
		public void SetPixels(Color[] colors) { Array.Copy(colors, pixels, Math.Min(colors.Length, pixels.Length)); }
		public void SetPixels32(Color32[] colors) { for (int i = 0; i < Math.Min(colors.Length, pixels.Length); i++) pixels[i] = colors[i]; }
		public void Apply() { }
		public void Apply(bool updateMipmaps) { }
		public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
		public void ReadPixels(Rect source, int destX, int destY) { }
		public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps) { }
		public bool Resize(int w, int h) { width = w; height = h; pixels = new Color[w * h]; return true; }
		/// <summary>
		/// Only a PNG header is read: bytes 16–23 set width and height, and all pixels are reset to
		/// default values, so bytes 16–19 of 0,0,1,0 give width 256. Other data of 24 bytes or more
		/// returns true with the size unchanged, where Unity returns false for data it cannot
		/// decode.
		/// </summary>
		public bool LoadImage(byte[] data)
		{
			// PNG: width and height are big-endian ints at 16 and 20.
			if (data == null || data.Length < 24) return false;
			if (data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
				Resize(data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19], data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23]);
			return true;
		}
		public byte[] EncodeToPNG() { return new byte[0]; }
		public byte[] EncodeToJPG() { return new byte[0]; }
		public byte[] GetRawTextureData() { return new byte[0]; }
	}

	public class RenderTexture : Texture
	{
		public static RenderTexture active { get; set; }
		public int depth { get; set; }
		public RenderTextureFormat format { get; set; }
		public bool useMipMap { get; set; }
		public int antiAliasing { get; set; } = 1;
		public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth, format, RenderTextureReadWrite.Default) { }
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
		{
			this.width = width;
			this.height = height;
			this.depth = depth;
			this.format = format;
			name = "";
		}
		public bool Create() { return true; }
		public void Release() { }
		public bool IsCreated() { return true; }
		public void DiscardContents() { }
		public static RenderTexture GetTemporary(int width, int height) { return new RenderTexture(width, height, 0); }
		public static RenderTexture GetTemporary(int width, int height, int depthBuffer) { return new RenderTexture(width, height, depthBuffer); }
		public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format) { return new RenderTexture(width, height, depthBuffer, format); }
		public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite) { return new RenderTexture(width, height, depthBuffer, format, readWrite); }
		public static void ReleaseTemporary(RenderTexture temp) { }
	}

	public sealed class Shader : Object
	{
		/// <summary>
		/// Any name gives a new shader, where Unity returns null for a shader it cannot find.
		/// </summary>
		public static Shader Find(string name) { return new Shader { name = name }; }
		public static int PropertyToID(string name) { return name.GetHashCode(); }
		public int renderQueue { get; set; } = 2000;
		public bool isSupported { get { return true; } }
	}

	public class Material : Object
	{
		readonly Dictionary<string, object> properties = new Dictionary<string, object>();
		public Shader shader { get; set; }
		public int renderQueue { get; set; } = 2000;
		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }
		public Vector2 mainTextureScale { get { return GetTextureScale("_MainTex"); } set { SetTextureScale("_MainTex", value); } }
		public string[] shaderKeywords { get; set; } = new string[0];
		Material() : this((Shader)null) { }
		public Material(Shader shader) { this.shader = shader; name = shader?.name ?? ""; }
		public Material(Material source) { CopyPropertiesFromMaterial(source); shader = source.shader; renderQueue = source.renderQueue; name = source.name; }
		public void CopyPropertiesFromMaterial(Material mat) { foreach (var p in mat.properties) properties[p.Key] = p.Value; }
		public bool HasProperty(string name) { return true; }
		public bool HasProperty(int id) { return true; }
		T Get<T>(string key, T fallback) { return properties.TryGetValue(key, out object v) && v is T t ? t : fallback; }
		public void SetTexture(string name, Texture value) { properties[name] = value; }
		public void SetTexture(int id, Texture value) { properties["#" + id] = value; }
		public Texture GetTexture(string name) { return Get<Texture>(name, null); }
		public Texture GetTexture(int id) { return Get<Texture>("#" + id, null); }
		public void SetColor(string name, Color value) { properties[name] = value; }
		public void SetColor(int id, Color value) { properties["#" + id] = value; }
		public Color GetColor(string name) { return Get(name, Color.white); }
		public Color GetColor(int id) { return Get("#" + id, Color.white); }
		public void SetFloat(string name, float value) { properties[name] = value; }
		public void SetFloat(int id, float value) { properties["#" + id] = value; }
		public float GetFloat(string name) { return Get(name, 0f); }
		public float GetFloat(int id) { return Get("#" + id, 0f); }
		public void SetInt(string name, int value) { properties[name] = (float)value; }
		public int GetInt(string name) { return (int)Get(name, 0f); }
		public void SetVector(string name, Vector4 value) { properties[name] = value; }
		public void SetVector(int id, Vector4 value) { properties["#" + id] = value; }
		public Vector4 GetVector(string name) { return Get(name, Vector4.zero); }
		public void SetTextureOffset(string name, Vector2 value) { properties[name + "#offset"] = value; }
		public Vector2 GetTextureOffset(string name) { return Get(name + "#offset", Vector2.zero); }
		public void SetTextureScale(string name, Vector2 value) { properties[name + "#scale"] = value; }
		public Vector2 GetTextureScale(string name) { return Get(name + "#scale", Vector2.one); }
		public void SetMatrix(string name, Matrix4x4 value) { properties[name] = value; }
		public void EnableKeyword(string keyword) { }
		public void DisableKeyword(string keyword) { }
		public bool SetPass(int pass) { return true; }
	}

	public static class Graphics
	{
		public static void Blit(Texture source, RenderTexture dest) { }
		public static void Blit(Texture source, RenderTexture dest, Material mat) { }
		public static void Blit(Texture source, RenderTexture dest, Material mat, int pass) { }
		public static void Blit(Texture source, Material mat) { }
	}

	public sealed class Camera : Behaviour
	{
		public static Camera main
		{
			get
			{
				foreach (Camera c in Object.FindObjectsOfType<Camera>()) if (c.enabled && c.tag == "MainCamera") return c;
				return null;
			}
		}
		public static Camera current { get { return main; } }
		public static Camera[] allCameras { get { return Object.FindObjectsOfType<Camera>(); } }
		public float fieldOfView { get; set; } = 60f;
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public float depth { get; set; }
		public float aspect { get; set; } = (float)Screen.width / Screen.height;
		public int cullingMask { get; set; } = -1;
		public Color backgroundColor { get; set; }
		public RenderTexture targetTexture { get; set; }
		public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
		public Rect pixelRect { get { return new Rect(0f, 0f, pixelWidth, pixelHeight); } set { } }
		public int pixelWidth { get { return Screen.width; } }
		public int pixelHeight { get { return Screen.height; } }
		public bool useOcclusionCulling { get; set; }
		public void Render() { }
		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			if (orthographic)
			{
				Vector3 local = transform.InverseTransformPoint(position);
				float h = orthographicSize * 2f, w = h * aspect;
				return new Vector3(local.x / w + 0.5f, local.y / h + 0.5f, local.z);
			}
			Vector3 p = transform.InverseTransformPoint(position);
			float t = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * Mathf.Max(p.z, 1E-05f);
			return new Vector3(p.x / (t * aspect) * 0.5f + 0.5f, p.y / t * 0.5f + 0.5f, p.z);
		}
		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			if (orthographic)
			{
				float h = orthographicSize * 2f, w = h * aspect;
				return transform.TransformPoint(new Vector3((position.x - 0.5f) * w, (position.y - 0.5f) * h, position.z));
			}
			float t = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * position.z;
			return transform.TransformPoint(new Vector3((position.x - 0.5f) * 2f * t * aspect, (position.y - 0.5f) * 2f * t, position.z));
		}
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 v = WorldToViewportPoint(position);
			return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
		}
		public Vector3 ScreenToWorldPoint(Vector3 position) { return ViewportToWorldPoint(new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z)); }
		public Vector3 ScreenToViewportPoint(Vector3 position) { return new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z); }
		public Vector3 ViewportToScreenPoint(Vector3 position) { return new Vector3(position.x * pixelWidth, position.y * pixelHeight, position.z); }
	}

	public class Renderer : Component
	{
		Material[] materials_ = new Material[0];
		public bool enabled { get; set; } = true;
		public bool isVisible { get { return enabled; } }
		public Material material { get { return materials_.Length > 0 ? materials_[0] : null; } set { materials_ = new[] { value }; } }
		/// <summary>
		/// Same slot as material: reading material gives the shared object, not the per-renderer
		/// copy Unity makes.
		/// </summary>
		public Material sharedMaterial { get { return material; } set { material = value; } }
		public Material[] materials { get { return materials_; } set { materials_ = value ?? new Material[0]; } }
		public Material[] sharedMaterials { get { return materials_; } set { materials = value; } }
		public int sortingOrder { get; set; }
		public string sortingLayerName { get; set; } = "Default";
		public int sortingLayerID { get; set; }
		public Bounds bounds { get; set; }
		public bool receiveShadows { get; set; }
	}

	public class MeshRenderer : Renderer { }

	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh { get; set; }
		public Transform[] bones { get; set; } = new Transform[0];
		public Transform rootBone { get; set; }
		public bool updateWhenOffscreen { get; set; }
		public Bounds localBounds { get; set; }
		public void BakeMesh(Mesh mesh) { }
	}

	public sealed class MeshFilter : Component
	{
		public Mesh sharedMesh { get; set; }
		public Mesh mesh { get { return sharedMesh; } set { sharedMesh = value; } }
	}

	public sealed class Mesh : Object
	{
		public Mesh() { name = ""; }
		public Vector3[] vertices { get; set; } = new Vector3[0];
		public Vector3[] normals { get; set; } = new Vector3[0];
		public Vector4[] tangents { get; set; } = new Vector4[0];
		public Vector2[] uv { get; set; } = new Vector2[0];
		public Vector2[] uv2 { get; set; } = new Vector2[0];
		public Color[] colors { get; set; } = new Color[0];
		public Color32[] colors32 { get; set; } = new Color32[0];
		public int[] triangles { get; set; } = new int[0];
		public Matrix4x4[] bindposes { get; set; } = new Matrix4x4[0];
		public BoneWeight[] boneWeights { get; set; } = new BoneWeight[0];
		public Bounds bounds { get; set; }
		public int vertexCount { get { return vertices.Length; } }
		public int subMeshCount { get; set; } = 1;
		public void RecalculateBounds()
		{
			if (vertices.Length == 0) { bounds = new Bounds(); return; }
			var b = new Bounds(vertices[0], Vector3.zero);
			foreach (Vector3 v in vertices) b.Encapsulate(v);
			bounds = b;
		}
		public void RecalculateNormals() { }
		public void MarkDynamic() { }
		/// <summary>
		/// Tangents, uv2, colors32 and bone weights are kept, which Unity's Clear also empties.
		/// </summary>
		public void Clear() { vertices = new Vector3[0]; triangles = new int[0]; uv = new Vector2[0]; colors = new Color[0]; }
		public void CombineMeshes(CombineInstance[] combine) { CombineMeshes(combine, true, true); }
		public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes) { CombineMeshes(combine, mergeSubMeshes, true); }
		/// <summary>
		/// Only vertices and triangles are merged, into one triangle list whatever mergeSubMeshes
		/// or subMeshIndex say. Each mesh's indices are shifted by the vertices already added, so
		/// after a 4-vertex mesh, index 0 becomes 4.
		/// </summary>
		public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices)
		{
			var verts = new List<Vector3>();
			var tris = new List<int>();
			foreach (CombineInstance c in combine)
			{
				if (c.mesh == null) continue;
				int offset = verts.Count;
				foreach (Vector3 v in c.mesh.vertices) verts.Add(useMatrices ? c.transform.MultiplyPoint3x4(v) : v);
				foreach (int t in c.mesh.triangles) tris.Add(t + offset);
			}
			vertices = verts.ToArray();
			triangles = tris.ToArray();
		}
		public void SetTriangles(int[] tris, int submesh) { triangles = tris; }
		public int[] GetTriangles(int submesh) { return triangles; }
	}

	public struct CombineInstance
	{
		public Mesh mesh { get; set; }
		public int subMeshIndex { get; set; }
		public Matrix4x4 transform { get; set; }
	}

	[Serializable]
	public struct BoneWeight
	{
		public int boneIndex0 { get; set; }
		public int boneIndex1 { get; set; }
		public int boneIndex2 { get; set; }
		public int boneIndex3 { get; set; }
		public float weight0 { get; set; }
		public float weight1 { get; set; }
		public float weight2 { get; set; }
		public float weight3 { get; set; }
	}

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }
		public Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;
	}

	public class Collider2D : Behaviour { }

	public sealed class Flare : Object { }

	public sealed class LensFlare : Behaviour
	{
		public Flare flare { get; set; }
		public float brightness { get; set; } = 1f;
		public float fadeSpeed { get; set; } = 3f;
		public Color color { get; set; } = Color.white;
	}

	public sealed class AudioListener : Behaviour
	{
		public static float volume { get; set; } = 1f;
		public static bool pause { get; set; }
	}

	public sealed class AudioClip : Object
	{
		public float length { get; set; }
	}

	public sealed class ParticleSystem : Component
	{
		public bool isPlaying { get; private set; }
		public bool isStopped { get { return !isPlaying; } }
		public bool loop { get; set; }
		public float duration { get; set; } = 5f;
		public float playbackSpeed { get; set; } = 1f;
		public void Play() { isPlaying = true; }
		public void Play(bool withChildren) { isPlaying = true; }
		public void Stop() { isPlaying = false; }
		public void Stop(bool withChildren) { isPlaying = false; }
		/// <summary>
		/// Pausing counts as stopped here, so isStopped becomes true; Unity keeps a paused system
		/// neither playing nor stopped.
		/// </summary>
		public void Pause() { isPlaying = false; }
		public void Clear() { }
		public void Simulate(float t) { }
		public bool IsAlive() { return isPlaying; }
		public bool IsAlive(bool withChildren) { return isPlaying; }
	}

	public sealed class Font : Object
	{
		public Material material { get; set; }
		public int fontSize { get; set; }
		public bool dynamic { get { return true; } }
		public void RequestCharactersInTexture(string characters) { }
		public void RequestCharactersInTexture(string characters, int size) { }
		public void RequestCharactersInTexture(string characters, int size, FontStyle style) { }
		public bool GetCharacterInfo(char ch, out CharacterInfo info) { return GetCharacterInfo(ch, out info, 0); }
		public bool GetCharacterInfo(char ch, out CharacterInfo info, int size) { return GetCharacterInfo(ch, out info, size, FontStyle.Normal); }
		public bool GetCharacterInfo(char ch, out CharacterInfo info, int size, FontStyle style)
		{
			// Every character is found, with advance equal to size, or 16 when size is 0; Unity
			// returns false for characters not yet in the font texture.
			info = new CharacterInfo { index = ch, size = size, style = style, advance = size > 0 ? size : 16 };
			return true;
		}
		public bool HasCharacter(char c) { return true; }
	}

	public enum FontStyle { Normal = 0, Bold = 1, Italic = 2, BoldAndItalic = 3 }

	public struct CharacterInfo
	{
		public int index;
		public int size;
		public FontStyle style;
		public int advance { get; set; }
		public float width { get { return advance; } set { advance = (int)value; } }
		public int glyphWidth { get; set; }
		public int glyphHeight { get; set; }
	}
}
