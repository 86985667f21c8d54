/*
 * Applies a full-screen shader effect to the camera image. OnRenderImage passes a wrapping timer,
 * the Level and Distance settings and the source size into a lazily created material, then blits
 * through it. When the shader is missing it falls back to a plain copy. Static fields mirror the
 * settings so that, while playing, Update copies them back into the instance.
 */
using UnityEngine;

[ExecuteInEditMode]
[AddComponentMenu ("Camera Filter Pack/Blur/DitherOffset")]
public class CameraFilterPack_Blur_DitherOffset : MonoBehaviour
{
	#region Variables
	public Shader SCShader;
	private float TimeX = 1.0f;
	private Vector4 ScreenResolution;
	private Material SCMaterial;
	[Range(1, 16)]
	public int Level = 4;
	public static int ChangeLevel;
	public Vector2 Distance=new Vector2(30f,0f);
	public static Vector2 ChangeDistance;
	#endregion
	#region Properties
	Material material
	{
		get
		{
			// The material is built on first use and hidden from the scene; OnDisable destroys it,
			// and the next render rebuilds it.
			if(SCMaterial == null)
			{
				SCMaterial = new Material(SCShader);
				SCMaterial.hideFlags = HideFlags.HideAndDontSave; 
			}
			return SCMaterial;
		}
	}
	#endregion
	void Start () 
	{
		ChangeLevel = Level;
		ChangeDistance = Distance;
		SCShader = Shader.Find("CameraFilterPack/Blur_DitherOffset");
		if(!SystemInfo.supportsImageEffects)
		{
			enabled = false;
			return;
		}
	}
	void OnRenderImage (RenderTexture sourceTexture, RenderTexture destTexture)
	{
		if(SCShader != null)
		{
			TimeX+=Time.deltaTime;
			// TimeX grows by frame time and wraps to 0 once it passes 100.
			if (TimeX>100)  TimeX=0;
			material.SetFloat("_TimeX", TimeX);
			material.SetFloat("_Level", Level);
             material.SetVector("_Distance",Distance);
			material.SetVector("_ScreenResolution",new Vector4(sourceTexture.width,sourceTexture.height,0.0f,0.0f));
			Graphics.Blit (sourceTexture, destTexture, material);
		}
		else
		{
			Graphics.Blit (sourceTexture, destTexture);
		}
	}
	
	
void OnValidate ()
	{
	ChangeLevel = Level;
		ChangeDistance = Distance;}
	void Update()
	{
		// Only in play mode does Update overwrite the instance values with the statics, so a value
		// written to ChangeLevel or ChangeDistance elsewhere takes effect on the next frame.
		if (Application.isPlaying) {
		Level = ChangeLevel;
			Distance = ChangeDistance;
}
	}

void OnDisable ()
	{
		if(SCMaterial)
		{
			DestroyImmediate(SCMaterial);
		}
	}
	

}
