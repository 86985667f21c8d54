/*
 * Base for view animations whose Show and Hide only run the optional complete callback at once;
 * subclasses override them to animate before calling it.
 */
using UnityEngine;
using App.Util;

namespace App.View.Animation
{
    public interface IControllerAnimation
    {
        void Show(System.Action complete);

        void Hide(System.Action complete);
    }

    public abstract class ControllerAnimation : MonoBehaviour ,IControllerAnimation
    {
        public virtual void Show(System.Action complete = null)
        {
            if (complete != null)
            {
                complete();
            }
        }

        public virtual void Hide(System.Action complete = null)
        {
            if (complete != null)
            {
                complete();
            }
        }
    }
}
