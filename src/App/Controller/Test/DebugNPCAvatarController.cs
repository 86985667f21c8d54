/*
 * Debug scene for NPC avatars. OnGUI draws one of four menus chosen by mode, plus a Capture Face
 * button shown in every menu. Picking an NPC runs ChangeAvatar, which destroys the NPC held in the
 * resource slot, builds the chosen master into the avatar, then stores it in the dispatcher under
 * "NPC" and notifies. The emotion menu applies an emotion to the avatar and previews eye and mouth
 * textures beside each entry. Capturing walks every NPC master and every Emotion value, building
 * and posing each one before saving the middle of the screen as PNG bytes under baseDir.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using BattleServer.Shared.Logic;
using App.Controller;
using static App.Model.Master.AvatarParts;
using App.Util;
using App.View.Common;

namespace App.Controller.Test
{
	public class DebugNPCAvatarController : SceneController
	{
		private const float BUTTON_WIDTH		= 200.0f;
		private const float BUTTON_HEIGHT		= 60.0f;
		private const string ANIMATORCONTROLLER_PATH = "Assets/Data/Resources/Npc/{0}/{1}.controller";
		[SerializeField]
		private Npc	avatar;

		/// <summary>
		/// Selects which menu OnGUI draws; the Top menu switches to the others, and each other
		/// menu's Back button returns to Top.
		/// </summary>
		private enum Mode
		{
			Top			= 0,
			SelectNPC,
			PlayMotion,
			SelectEmotion,
		}
		private Mode mode;

		/// <summary>
		/// Shared by all the scroll views, so the offset left in one menu carries into the next one
		/// opened.
		/// </summary>
		private Vector2 scrollViewVector = Vector2.zero;

		/// <summary>
		/// A folder named Capture beside the directory that Application.dataPath points to; capture
		/// subfolders are appended to it.
		/// </summary>
		private string baseDir
		{
			get
			{
				return Application.dataPath + "/../Capture";
			}
		}

		/// <summary>
		/// Waits a frame, creates the debug GUI, waits for the rimlight parameters to load, and
		/// only then notifies the dispatcher.
		/// </summary>
		public override IEnumerator OnLoad(ControllerRequest request)
		{
			yield return 0;
			DebugGUI.Instanciate();

			yield return CoroutineWrapper.BeginCoroutine(RimlightApplicator.LoadRimlightParameter(), null);

			dispatcher.Notify();
    	}

		private IEnumerator ChangeAvatar(App.Model.Master.AvatarNpc npc)
		{
			// The current NPC is destroyed first, so the slot is empty before Build fills the
			// avatar again.
			SySingleton<SyResourcesSlot>.Instance.Npc.Destroy();

			yield return CoroutineWrapper.BeginCoroutine(avatar.Build(npc), null);
			// Set only after Build has been waited on, so the stored NPC matches the avatar that
			// is shown.
			dispatcher.Set("NPC", npc);
			dispatcher.Notify();
		}

		void OnGUI()
		{
			switch(mode)
			{
			case Mode.Top:
				ShowTopUI();
				break;
			case Mode.SelectNPC:
				ShowSelectNPCUI();
				break;
			case Mode.PlayMotion:
				ShowPlayMotionUI();
				break;
			case Mode.SelectEmotion:
				ShowSelectEmotionUI();
				break;
			}

			// 顔画像キャプチャのテスト
			if( GUI.Button( new Rect( SafeScreen.width - BUTTON_WIDTH, 0, BUTTON_WIDTH, BUTTON_HEIGHT ), "Capture Face" ))
			{
				// "/tmp" is appended to baseDir, so files land in Capture/tmp rather than the
				// system temp folder.
				StartCoroutine( CaptureAllFacialExpressions( "/tmp" ));
			}
		}

		/// <summary>
		/// Content height is the Mode member count times the button height, 4 × 60 = 240, while the
		/// three buttons below fill 180.
		/// </summary>
		private void ShowTopUI()
		{
			// イニシャライズ
			scrollViewVector = GUI.BeginScrollView( new Rect( 0, 0, 220, SafeScreen.height ), scrollViewVector, 
				new Rect( 0, 0, BUTTON_WIDTH, Enum.GetNames(typeof(Mode)).Length * BUTTON_HEIGHT ) );
			float currentPositionY = 0;

			if( GUI.Button( new Rect( 0, currentPositionY, BUTTON_WIDTH, BUTTON_HEIGHT ), "Select NPC" ))
			{
				mode = Mode.SelectNPC;
			}
			currentPositionY += BUTTON_HEIGHT;

			if( GUI.Button( new Rect( 0, currentPositionY, BUTTON_WIDTH, BUTTON_HEIGHT ), "Play Motion" ))
			{
				mode = Mode.PlayMotion;
			}
			currentPositionY += BUTTON_HEIGHT;

			if( GUI.Button( new Rect( 0, currentPositionY, BUTTON_WIDTH, BUTTON_HEIGHT ), "Select Emotion" ))
			{
				mode = Mode.SelectEmotion;
			}
			GUI.EndScrollView();
		}

		/// <summary>
		/// The Back button sits above the scroll view, which starts at y 60 and is 60 shorter than
		/// the screen; the master list is read again on every OnGUI call.
		/// </summary>
		private void ShowSelectNPCUI()
		{
			if( GUI.Button( new Rect( 0, 0, BUTTON_WIDTH, BUTTON_HEIGHT ), "Back" ))
			{
				mode = Mode.Top;
			}

			List<App.Model.Master.AvatarNpc> masters = MasterCacher<BattleServer.Shared.Logic.AvatarNpcCacher, App.Model.Master.AvatarNpc>.Instance().ToList();

			scrollViewVector = GUI.BeginScrollView( new Rect( 0, BUTTON_HEIGHT, 220, SafeScreen.height - BUTTON_HEIGHT ), scrollViewVector, 
				new Rect( 0, 0, BUTTON_WIDTH, masters.Count * BUTTON_HEIGHT ) );
			
			float currentPositionY = 0;
			foreach( App.Model.Master.AvatarNpc master in masters )
			{
				if( GUI.Button( new Rect( 0, currentPositionY, BUTTON_WIDTH, BUTTON_HEIGHT ), master.name ))
				{
					// Starts the rebuild without waiting for it, so OnGUI keeps drawing while the
					// NPC loads.
					CoroutineWrapper.BeginCoroutine(ChangeAvatar(master), null);
				}

				currentPositionY += BUTTON_HEIGHT;
			}

			GUI.EndScrollView();
		}

		private void ShowPlayMotionUI()
		{
			if( GUI.Button( new Rect( 0, 0, BUTTON_WIDTH, BUTTON_HEIGHT ), "Back" ))
			{
				mode = Mode.Top;
			}
		}

		private void ShowSelectEmotionUI()
		{
			if( GUI.Button( new Rect( 0, 0, BUTTON_WIDTH, BUTTON_HEIGHT ), "Back" ))
			{
				mode = Mode.Top;
			}			

			Array emotions = Enum.GetValues(typeof(App.Model.Master.AvatarParts.Emotion));
			// Content height counts every Emotion value, including blink and talk, which the loop
			// below skips.
			scrollViewVector = GUI.BeginScrollView( new Rect( 0, BUTTON_HEIGHT, 220, SafeScreen.height - BUTTON_HEIGHT ), scrollViewVector, 
				new Rect( 0, 0, BUTTON_WIDTH, emotions.Length * BUTTON_HEIGHT ) );
			
			float currentPositionY = 0;

			foreach( Emotion emotion in Enum.GetValues(typeof(Emotion)) )
			{
				// 瞬きと会話は除く
				if( emotion == Emotion.blink || emotion == Emotion.talk )	{ continue; }

				if( GUI.Button( new Rect( 0, currentPositionY, BUTTON_WIDTH, BUTTON_HEIGHT ), emotion.ToString() ))
				{
					CoroutineWrapper.BeginCoroutine(avatar.SetEmotion(emotion), null);
				}

				// Previews come from the own user's avatar eye and mouth masters, not from the
				// selected NPC, and are loaded from Resources as "path/filename" on every OnGUI
				// call.
				string	path		= Global.UserService.OwnUser.avatar.GetEyeMaster().GetTexturePath(emotion);
		    	string	filename	= Global.UserService.OwnUser.avatar.GetEyeMaster().GetTextureFileName(emotion);
				Texture	tex			= Resources.Load(string.Format("{0}/{1}", path, filename)) as Texture;
				// Each preview is a 60 × 60 square drawn over the 200-wide button: the eye at x
				// 0–60 and the mouth at x 140–200.
				GUI.DrawTexture(new Rect(0, currentPositionY, BUTTON_HEIGHT, BUTTON_HEIGHT), tex);

				path		= Global.UserService.OwnUser.avatar.GetMouthMaster().GetTexturePath(emotion);
		    	filename	= Global.UserService.OwnUser.avatar.GetMouthMaster().GetTextureFileName(emotion);
				tex			= Resources.Load(string.Format("{0}/{1}", path, filename)) as Texture;
				GUI.DrawTexture(new Rect(140, currentPositionY, BUTTON_HEIGHT, BUTTON_HEIGHT), tex);

				currentPositionY += BUTTON_HEIGHT;
			}
			GUI.EndScrollView();
		}

		private IEnumerator CaptureAllFacialExpressions( string dir )
		{
			string	dir_path = baseDir + dir;

			// If the folder cannot be created, the error is logged and the capture ends before any
			// NPC is built.
			if( !Directory.Exists(dir_path) )
			{
    			try
				{
    				Directory.CreateDirectory(dir_path);
    			}
    			catch( Exception ex )
				{
					Debug.LogError( ex );
					yield break;
    			}
			}

			// One 160 × 160 texture is reused for every shot and destroyed after the last NPC.
			Texture2D	screenShotTexture = new Texture2D( 160, 160, TextureFormat.ARGB32, false );
			List<App.Model.Master.AvatarNpc> masters = MasterCacher<BattleServer.Shared.Logic.AvatarNpcCacher, App.Model.Master.AvatarNpc>.Instance().ToList();

			foreach( App.Model.Master.AvatarNpc master in masters )
			{
				yield return CoroutineWrapper.BeginCoroutine(avatar.Build(master), null);

				// Unlike the emotion menu, every Emotion value is captured here, blink and talk
				// included.
				foreach( Emotion emotion in Enum.GetValues(typeof(Emotion) ))
				{
					yield return CoroutineWrapper.BeginCoroutine(avatar.SetEmotion(emotion), null);
					// ReadPixels must run after the frame has rendered, so this waits for the end
					// of the frame in which the emotion was set.
					yield return new WaitForEndOfFrame();

					// For master "A" with eye 3, mouth 5 and emotion talk, the path ends in
					// "A_talk_eye_3_mouth_5"; no extension is added although the bytes are PNG.
					string file_path = string.Format( "{0}/{1}_{2}_eye_{3}_mouth_{4}", dir_path, master.name, emotion.ToString(), master.avatar.eye, master.avatar.mouth );
					// Removes a capture left by an earlier run; File.Delete does not throw when
					// the file is missing.
					File.Delete( file_path );

					// Copies a 160 × 160 block centred horizontally; on a 1280 × 720 SafeScreen it
					// starts at x 560, y 420.
					screenShotTexture.ReadPixels( new Rect( SafeScreen.width / 2 - 80, SafeScreen.height / 2 + 60, 160, 160 ), 0, 0 );
					screenShotTexture.Apply();

					byte[]	imageBytes = screenShotTexture.EncodeToPNG( );
		    		File.WriteAllBytes( file_path, imageBytes );
				}
			}

			Destroy( screenShotTexture );
		}
	}
}
