using App.Model.Users;
using UnityEngine;

/// <summary>
/// The player's avatar drawn by its own camera into the render texture that a dialog shows. The
/// camera takes the framing the dialog asks for: whole body, guild, upper body (salon) or stain.
/// </summary>
public class AvatarRenderTexture : MonoBehaviour
{
	public App.View.Common.Avatar avatar;

	[SerializeField] Transform cameraTransform;
	[SerializeField] Vector3 bodyCameraPosition;
	[SerializeField] Vector3 guildCameraPosition;
	[SerializeField] Vector3 upperBodyCameraPosition;
	[SerializeField] Vector3 stainCameraPosition;

	public Coroutine SetAvatar(UserStatus status)
	{
		MoveCamera(bodyCameraPosition);
		return avatar.Build(status.artifacts, status.avatar, status.job_id);
	}

	public Coroutine UpdateAvatar(UserStatus status)
	{
		return avatar.Build(status.artifacts, status.avatar, status.job_id, null, true);
	}

	public Coroutine SetAvatarToGuild(UserStatus status)
	{
		MoveCamera(guildCameraPosition);
		return avatar.Build(status.artifacts, status.avatar, status.job_id);
	}

	public Coroutine SetAvatarToUpperBody(UserStatus status)
	{
		MoveCamera(upperBodyCameraPosition);
		return avatar.Build(status.artifacts, status.avatar, status.job_id);
	}

	public Coroutine SetAvatarToStain(UserStatus status)
	{
		MoveCamera(stainCameraPosition);
		return avatar.Build(status.dress, status.avatar, status.job_id, null, true, false);
	}

	private void MoveCamera(Vector3 position)
	{
		if (cameraTransform != null)
		{
			cameraTransform.localPosition = position;
		}
	}
}
