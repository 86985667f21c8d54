/*
 * Base MonoBehaviour for views that register with a ControllerBase's dispatcher and redraw when it
 * notifies them. The controller comes from the serialized field or, when that is empty, from the
 * nearest parent. Registration is tried in Awake and again in Start; SetController and
 * ResetController swap the controller, and OnDestroy unregisters. OnNotify runs a start hook, then
 * the subclass's UpdateView, then a complete hook. Awake wires these hooks to move the object away
 * from its place and afterwards restore it and refresh NGUI panels and widgets. Get and GetByPath
 * read values stored in the dispatcher, the latter walking a dotted path by reflection.
 */
using App.Controller;
using BattleServer.Shared.UnityWrap;
using System;
using System.Reflection;
using UnityEngine;

namespace App.View
{
    public abstract class ViewBase : MonoBehaviour, IView
    {
        public delegate void OnNotifyStart();
        public delegate void OnNotifyComplete();

        public OnNotifyStart onNotifyStart;
        public OnNotifyComplete onNotifyComplete;

        /// <summary>
        /// When left empty, GetController fills this from the parents on first use and keeps it.
        /// </summary>
        [SerializeField]
        protected ControllerBase controller;
        /// <summary>
        /// Prevents double registration in InitContoller and limits OnDestroy's UnRegist to views
        /// that were actually registered.
        /// </summary>
        protected bool registered = false;
        public Vector3 localPosition;

        //Dialog表示時にViewの初期化終了を待つフラグ
        protected bool ready = true;

        public virtual void Awake()
        {
            // If no controller is found yet, registered stays false and the call in Start tries
            // again; after a success that second call does nothing.
            this.InitContoller();

            // The hooks are assigned here, so a subclass that overrides Awake without calling base
            // leaves them null unless it sets them itself; OnNotify checks for null.
            onNotifyStart = () =>
            {
                // The current position is saved first so the complete hook can put the view back
                // after UpdateView has run.
                localPosition = transform.localPosition;
                transform.localPosition = new Vector3(2000, 2000, 0); 
            };
            onNotifyComplete = () =>
            {
                transform.localPosition = localPosition;

                foreach (var panel in GetComponentsInChildren<UIPanel>(true))
                {
                    panel.Refresh();
                }

                // Widgets re-anchor and redraw only after the original position is back, inactive
                // ones included because of the true argument.
                foreach (var widget in GetComponentsInChildren<UIWidget>(true))
                {
                    widget.ResetAnchors();
                    widget.Invalidate(true);
                }
            };
        }

        public virtual void OnDestroy()
        {
            if (this.registered)
            {
                IController ctrl = this.GetController();
                if (ctrl != null)
                {
                    ctrl.Dispatcher.UnRegist(this);
                    registered = false;
                }
            }
        }

        public void InitContoller()
        {
            if (!registered)
            {
                IController ctrl = this.GetController();
                if (ctrl != null)
                {
                    ctrl.Dispatcher.Regist(this);
                    this.registered = true;
                }
            }
        }

        /// <summary>
        /// The argument must not be null, since its Dispatcher is used directly; the old
        /// controller, if any, is unregistered first.
        /// </summary>
        public void SetController(ControllerBase controller)
        {
            if (this.controller != null)
            {
                this.controller.Dispatcher.UnRegist(this);
            }
            this.controller = controller;
            this.controller.Dispatcher.Regist(this);
            this.registered = true;
        }

        /// <summary>
        /// Forgets the current controller and looks one up again from the parents, so a view moved
        /// under another controller can register there.
        /// </summary>
        public void ResetController()
        {
            if (controller != null)
            {
                controller.Dispatcher.UnRegist(this);
                controller = null;
                registered = false;
            }
            InitContoller();
        }

        public virtual void Start()
        {
            this.InitContoller();
            this.UpdateView();
        }

        public void OnNotify()
        {
            if (onNotifyStart != null)
                onNotifyStart();
            this.UpdateView();
            if (onNotifyComplete != null)
                onNotifyComplete();
        }

#pragma warning disable 162
        public virtual bool IsReady()
        {
            return this.ready;
        }
#pragma warning restore 162

        public virtual void UpdateView()
        {
            DebugWrap.Log("Need Implement UpdateView");
        }

        /// <summary>
        /// A failed lookup is not cached, so each call searches the parents again until one is
        /// found.
        /// </summary>
        public ControllerBase GetController()
        {
            if (this.controller == null)
            {
                this.controller = NGUITools.FindInParents<ControllerBase>(this.gameObject);
            }
            return this.controller;
        }

        /// <summary>
        /// Returns null when the found controller is not a T, while the field still keeps it.
        /// </summary>
        protected T GetController<T>() where T : ControllerBase
        {
            if (this.controller == null)
            {
                this.controller = NGUITools.FindInParents<ControllerBase>(this.gameObject);
            }

            return this.controller as T;
        }

        public object Get(string key)
        {
            ControllerBase ctrl = this.GetController();
            if (ctrl != null)
            {
                return ctrl.Dispatcher.Get(key);
            }
            return null;
        }

        /// <summary>
        /// The first segment is a dispatcher key and the rest are public property or field names:
        /// "a.b.c" reads Get("a"), then its b, then that value's c. A path with no dot, or starting
        /// with one, is used whole as a key; a null value or a missing member along the way gives
        /// null.
        /// </summary>
        public object GetByPath(string path)
        {
            int dotIndex = path.IndexOf('.');
            object obj;
            if (dotIndex > 0)
            {
                string dicKey = path.Substring(0, dotIndex);
                obj = this.Get(dicKey);
                path = path.Substring(dotIndex + 1, path.Length - dotIndex - 1);
            }
            else
            {
                return this.Get(path);
            }

            var tokens = path.Split('.');
            foreach (var token in tokens)
            {
                if (obj == null)
                {
                    return null;
                }

                // A property wins over a field of the same name.
                PropertyInfo property = obj.GetType().GetProperty(token);
                if (property == null)
                {
                    var field = obj.GetType().GetField(token);
                    if (field == null)
                    {
                        return null;
                    }
                    obj = field.GetValue(obj);
                }
                else
                {
                    obj = property.GetGetMethod().Invoke(obj, null);
                }
            }
            return obj;
        }

        protected virtual void ClearChild()
        {
            // Destroy takes effect only at the end of the frame, so the children are still there
            // while this loop runs by index; DetachChildren unparents them at once, so childCount
            // is zero right after.
            for (int i = 0; i < this.transform.childCount; i++)
            {
                Destroy(this.transform.GetChild(i).gameObject);
            }

            this.transform.DetachChildren();
        }
    }
}
