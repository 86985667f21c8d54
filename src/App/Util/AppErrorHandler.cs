/*
 * Listens to Unity log messages while enabled, forwarding errors and exceptions to ErrorHandler
 * and warnings to WarningHandler. An error is also written into a debug text area and opens it.
 * OnGUI draws that area only in debug builds while Global.CanDisplayDebugObject is set, with
 * buttons to clear or reopen it and to save a screenshot.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System;
using Sy;

namespace App.Util
{
	public class AppErrorHandler : SySingleton<AppErrorHandler>
	{
		public event Application.LogCallback ErrorHandler;
		public event Application.LogCallback WarningHandler;

		string lastCondition;
		string lastStackTrace;
		LogType lastType;
		private bool isInputMode;
		private string text = string.Empty;

		void OnEnable()
		{
			Application.logMessageReceived += HandleLog;
		}
		
		void OnDisable()
		{
			Application.logMessageReceived -= HandleLog;
		}
		
		/// <summary>
		/// Only the latest error is kept; each new one overwrites the text, including anything
		/// typed into the area.
		/// </summary>
		public void HandleLog(string condition, string stackTrace, LogType type)
		{
			switch(type)
			{
				case LogType.Error:
				case LogType.Exception:
			
				if(ErrorHandler != null)
					ErrorHandler(condition, stackTrace, type);
				
				lastCondition = condition;
				lastStackTrace = stackTrace;
				lastType = type;
				
				text = "condition : " + lastCondition + "\nstackTrace : " + lastStackTrace + "\ntype : " + lastType;
				isInputMode = true;
				break;
				
			case LogType.Warning :
				if(WarningHandler != null)
					WarningHandler(condition, stackTrace, type);
				break;
			}
		}


		private void OnGUI()
		{
			if(Debug.isDebugBuild && Global.CanDisplayDebugObject)
			{
				if(isInputMode)
				{
					text = GUI.TextArea(new Rect(10, 160, 400, 200), text);
					if(GUI.Button(new Rect(10, 110, 100, 40), "Clear"))
					{
						text = string.Empty;
						isInputMode = false;
					}
					
					if(GUI.Button(new Rect(110, 110, 100, 40), "Send Error"))
					{
						CoroutineWrapper.BeginCoroutine(SendScreenShot(text), this);
						isInputMode = false;
					}
					
				}
				else
				{
					if(GUI.Button(new Rect(10, 110, 100, 40), "Show TextArea"))
					{
						text = string.Empty;
						isInputMode = true;
					}
					
					if (GUI.Button(new Rect(110, 110, 150, 40), "Send Texture Memory"))
					{
                        CoroutineWrapper.BeginCoroutine(SendScreenShot(GetTextureMemory()), this);
					}
				}
			}
		}
		
		IEnumerator SendScreenShot(string error)
		{
			// Hides the debug GUI so it is not captured; the flag is set back after the file is
			// written.
			Global.CanDisplayDebugObject = false;
			
			// Yielding a plain value waits one frame, so a frame renders without the GUI;
			// WaitForEndOfFrame then lets ReadPixels read the finished frame.
			yield return 10;
			
			yield return new WaitForEndOfFrame();
			
			string file_path = Application.persistentDataPath + "/screenshot.png";
			// Each capture replaces the previous screenshot file.
			File.Delete(file_path);
			
			Texture2D screenShotTexture = new Texture2D(SafeScreen.width, SafeScreen.height, TextureFormat.RGB24, false);
			screenShotTexture.ReadPixels(new Rect(0, 0, SafeScreen.width, SafeScreen.height), 0, 0);
			screenShotTexture.Apply();
			byte[] imageBytes = screenShotTexture.EncodeToPNG();
			File.WriteAllBytes(file_path, imageBytes);
			
			Global.CanDisplayDebugObject = true;
			
			// The texture is only needed for encoding and is destroyed to free its memory.
			GameObject.Destroy(screenShotTexture);
		}
		
		/// <summary>
		/// Builds a subject from the app id and the own user's uid; the body adds nickname, uid,
		/// device model, OS version and the given text.
		/// </summary>
		string GetMailTitle()
		{
			App.Model.User user = Global.UserService.OwnUser;
			return string.Format("[Error] AppID: {0}, uid: {1}", SyConfig.AppId, user.uid);
		}
		
		string GetMailBody(string error)
		{
			App.Model.User user = Global.UserService.OwnUser;
			string body = string.Empty;
			body += "nickname: "+user.nickname+"\n";
			body += "uid: "+ user.uid+"\n";
			body += "device: "+ SyDevice.GetModelName() + "\n";
			body += "os: "+ SyDevice.GetOsVersion()+ "\n";
			body += "\n"+error;
			return body;
		}

		/// <summary>
		/// Writes one entry per loaded texture with its runtime size in megabytes, so 2097152 bytes
		/// reads as '2MB'.
		/// </summary>
		string GetTextureMemory()
		{
			string list = string.Empty;
			var textures = Resources.FindObjectsOfTypeAll(typeof(Texture)) as Texture[];
			for (int ii=0; ii<textures.Length; ii++)
				list += string.Format("{0}: {1}", textures[ii].name, (Profiler.GetRuntimeMemorySize(textures[ii]) / 1024f / 1024f) + "MB\n");

			return list;	
		}
	}
}
