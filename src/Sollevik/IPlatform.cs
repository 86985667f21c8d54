/*
 * Platform permissions plus a platform interface for init, session, device and app info,
 * permission checks and requests, and credentials.
 */
using System;
using UnityEngine;

namespace Sollevik{
	public enum Permission{
		NONE,
		READ_PHONE_STATE,
		READ_CONTACTS,
		WRITE_CONTACTS,
		WRITE_EXTERNAL_STORAGE,
		READ_EXTERNAL_STORAGE,
		CAMERA,
		PERSISTENT_ACTIVITY,
		WAKE_LOCK,
	}

	public interface IPlatform{
		void Init();

		Session GetSession();
		string GetGuid();
		string GetLanguage();
		string GetStore();
		string GetAppVersion();
		string GetCountry();

		void hasPermission(Permission[] permission,Action<PermissionRequest[]> onResult);
		/// <summary>
		/// Its callback takes one PermissionRequest, whereas hasPermission reports an array at
		/// once.
		/// </summary>
		void requestPermission(Permission[] permissions,Action<PermissionRequest> onResult);

		Credential credential{get;set;}
		void SetSession(Session session);
	}
}
