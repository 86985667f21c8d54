/*
 * Supplies line sprites for a skill icon by cloning three template objects that stay hidden. Awake
 * hides the templates and fixes two of them at width 150. Each Get call clones a template under
 * the same parent, resets its position and scale, shows it, and records it. Init and OnDisable
 * destroy every recorded clone, so callers must ask again for lines after either one.
 */
using System.Collections.Generic;
using UnityEngine;

namespace App.View.Skill
{
	public class SkillIconView : App.View.ViewBase
	{
		public GameObject back;
		[SerializeField] private GameObject line;
		[SerializeField] private GameObject lineBase;
		[SerializeField] private GameObject lineAnime;

		private List<GameObject> caches = new List<GameObject>();

		public override void Awake()
		{
			base.Awake();
			line.SetActive(false);
			lineAnime.SetActive(false);
			lineBase.SetActive(false);
			// Clones copy the template, so this width carries over to each line and line base
			// created later.
			line.GetComponent<UIWidget>().width = 150;
			lineBase.GetComponent<UIWidget>().width = 150;
		}

		public void Init()
		{
			SetLineColor(Color.gray);
			back.SetActive(false);
			ClearCaches();
		}

		public void SetLineColor(Color color, GameObject obj = null)
		{
			// With no object given, both templates are recoloured, which affects only clones made
			// afterwards.
			if(obj == null)
			{
				line.GetComponent<UIWidget>().color = color;
				lineBase.GetComponent<UIWidget>().color = color;
			}
			else
			{
				obj.GetComponent<UIWidget>().color = color;
			}
		}

		public GameObject GetLine()
		{
			return GetObject(line);
		}
		public GameObject GetLineBase()
		{
			return GetObject(lineBase);
		}
		public GameObject GetLineAnime()
		{
			return GetObject(lineAnime);
		}

		public GameObject GetObject(GameObject o)
		{
			// The clone is kept in caches, so it is destroyed by ClearCaches. Callers should not
			// destroy it themselves.
			var obj = Instantiate(o);
			obj.transform.parent = o.transform.parent;
			obj.transform.localPosition = Vector3.zero;
			obj.transform.localScale = Vector3.one;
			caches.Add(obj);
			obj.SetActive(true);
			return obj;
		}

		void OnDisable()
		{
			ClearCaches();
		}

		void ClearCaches()
		{
			foreach(var cach in caches)
			{
				Destroy(cach);
			}
			caches.Clear();
		}
	}
}
