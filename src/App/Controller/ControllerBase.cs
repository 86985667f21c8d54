using UnityEngine;
using System.Collections;
using App.Util;
using App.View.Animation;

namespace App.Controller
{
	/// <summary>
	/// Base of every screen, panel, dialog and tab. Its start sets the app up (Setting, and
	/// Initialize when runInitialize is on) and then loads it, unless something loaded it first.
	/// Load shows the object and runs OnLoad; Unload runs OnUnload.
	/// </summary>
	public class ControllerBase : MonoBehaviour, IController
	{
		protected App.View.Dispatcher dispatcher = new App.View.Dispatcher();

		[HideInInspector]
		public ControllerAnimation controllerAnimation;

		/// <summary>
		/// Runs after the load animation has played.
		/// </summary>
		protected AnimationComplete loadAnimationCompleted;

		/// <summary>
		/// Runs after the unload animation has played.
		/// </summary>
		protected AnimationComplete unloadAnimationCompleted;

		/// <summary>
		/// Off for controllers that start before sign-in (the title) or inside a running app
		/// (dialogs).
		/// </summary>
		protected bool runInitialize = true;

		protected bool loadCalled = false;
		protected bool unloadCalled = false;

		/// <summary>
		/// True once OnLoad has finished, until the next Unload; taps are taken only then.
		/// </summary>
		public bool InLoadingProgress { get; private set; }

		public App.View.Dispatcher Dispatcher
		{
			get { return this.dispatcher; }
		}

		public virtual void Awake()
		{
			if (this.controllerAnimation == null)
			{
				this.controllerAnimation = GetComponent<ControllerAnimation>();
			}
		}

		public virtual IEnumerator Start()
		{
			yield return CoroutineWrapper.BeginCoroutine(AppInitialize.Setting());
			if (this.runInitialize)
			{
				yield return AppInitialize.Initialize();
			}
			if (!this.loadCalled)
			{
				yield return this.Load();
			}
		}

		public virtual YieldInstruction Load(ControllerRequest request = null, bool pushHistory = true)
		{
			this.loadCalled = true;
			this.unloadCalled = false;
			this.InLoadingProgress = false;
			this.gameObject.SetActive(true);
			return CoroutineWrapper.BeginCoroutine(this.LoadRoutine(request ?? new ControllerRequest()));
		}

		private IEnumerator LoadRoutine(ControllerRequest request)
		{
			yield return CoroutineWrapper.BeginCoroutine(this.OnLoad(request));
			this.InLoadingProgress = true;
		}

		public virtual IEnumerator OnLoad(ControllerRequest request)
		{
			yield break;
		}

		public void Reload(ControllerRequest request = null, bool pushHistory = true)
		{
			CoroutineWrapper.BeginCoroutine(this.ReloadRoutine(request, pushHistory));
		}

		private IEnumerator ReloadRoutine(ControllerRequest request, bool pushHistory)
		{
			yield return this.Unload();
			yield return this.Load(request, pushHistory);
		}

		public virtual YieldInstruction Unload()
		{
			this.unloadCalled = true;
			this.loadCalled = false;
			this.InLoadingProgress = false;
			return CoroutineWrapper.BeginCoroutine(this.OnUnload());
		}

		public virtual IEnumerator OnUnload()
		{
			yield break;
		}

		public YieldInstruction LoadAnimation()
		{
			return CoroutineWrapper.BeginCoroutine(this.LoadAnimationRoutine());
		}

		private IEnumerator LoadAnimationRoutine()
		{
			if (this.controllerAnimation == null)
			{
				yield break;
			}
			bool done = false;
			this.controllerAnimation.Show(() => done = true);
			while (!done)
			{
				yield return null;
			}
			if (this.loadAnimationCompleted != null)
			{
				yield return CoroutineWrapper.BeginCoroutine(this.loadAnimationCompleted());
			}
		}

		public YieldInstruction UnloadAnimation()
		{
			return CoroutineWrapper.BeginCoroutine(this.UnloadAnimationRoutine());
		}

		/// <summary>
		/// Without an animation there is nothing to play and unloadAnimationCompleted does not run:
		/// Unload has done that work.
		/// </summary>
		public IEnumerator UnloadAnimationRoutine()
		{
			if (this.controllerAnimation == null)
			{
				yield break;
			}
			bool done = false;
			this.controllerAnimation.Hide(() => done = true);
			while (!done)
			{
				yield return null;
			}
			if (this.unloadAnimationCompleted != null)
			{
				yield return CoroutineWrapper.BeginCoroutine(this.unloadAnimationCompleted());
			}
		}

		/// <summary>
		/// The nearest controller above this one, or null.
		/// </summary>
		public ControllerBase GetParentController()
		{
			return this.GetParentController<ControllerBase>();
		}

		public T GetParentController<T>() where T : ControllerBase
		{
			for (Transform parent = this.transform.parent; parent != null; parent = parent.parent)
			{
				T controller = parent.GetComponent<T>();
				if (controller != null)
				{
					return controller;
				}
			}
			return null;
		}
	}
}
