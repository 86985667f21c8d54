/*
 * A page indicator dot whose selected state is the active state of its onIcon child.
 */
using UnityEngine;
using App.Controller;

namespace App.View.Common
{
	public class UIPageIndexIconView : ViewBase
	{
		[SerializeField]
		private GameObject onIcon;
		
		public bool  onSelected
		{
			get 
			{
				return onIcon.activeSelf;
			}
			set 
			{
				onIcon.SetActive(value);
			}
		}
	}
}
