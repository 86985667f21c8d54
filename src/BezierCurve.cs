using UnityEngine;

/// <summary>
/// 3次ベジェ曲線: p0 is the start, p3 the end, p1 and p2 the control points.
/// </summary>
public class BezierCurve
{
	public Vector3 p0;
	public Vector3 p1;
	public Vector3 p2;
	public Vector3 p3;

	public BezierCurve(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
	{
		this.p0 = p0;
		this.p1 = p1;
		this.p2 = p2;
		this.p3 = p3;
	}

	/// <summary>
	/// The point at t (0 start, 1 end); t is clamped to 0..1.
	/// </summary>
	public Vector3 GetTimePoint(float t)
	{
		t = Mathf.Clamp01(t);
		float u = 1f - t;
		return u * u * u * p0 + 3f * u * u * t * p1 + 3f * u * t * t * p2 + t * t * t * p3;
	}
}
