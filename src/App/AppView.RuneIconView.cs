/*
 * Views for rune icons. RuneIconView binds an owned Rune and shows its quantity, a color-banded
 * rate and its slot sprite. For id 0 it shows empty-slot text; otherwise it shows the master's
 * icon, name and skill description, then sends InitIcon to the controller. RuneListItemView shows
 * a master Rune entry's name, description and icons.
 */
using UnityEngine;
using App.Model.Artifact;
using App.Controller.Status;
using App.View.Common;
using App.Controller;
using App.Model;
using App.Util;
using Sy.Util;

namespace App
{
	namespace View.Equip
	{
		public class RuneIconView : ListViewBase
		{
			public UISprite slot;
			public UISprite iconBack;
			public UISprite iconFront;
            public TextView quantity;
			public TextView rate;
			public TextView name;
			public TextView description;
			[SerializeField]
			private GameObject allBound;
			public UIDragDropContainer container;
			public bool isIconOnly = false;
            public UISprite disable;
            public SpriteView checkTexture;
			public Rune rune;

			public override void UpdateView()
			{
			}

			public override void UpdateWidget(Model.ModelBase model)
			{
				// The rune is cast before the base update, and everything below assumes the model
				// is a Rune.
				rune = model as Rune;
				base.UpdateWidget(model);

				allBound.SetActive(false);

                SetQuantity (rune.quantity);

                // Rate text is set only for a positive rate, otherwise the previous text stays;
                // the escaped percent sign prints literally rather than scaling by 100, so 25
                // shows "25%".
                if (rune.rate > 0)
				{
                    if (rune.rate < 1)
                        rate.text = (rune.rate + 0.04).ToString("0.#\\%");
                    else
                        rate.text = rune.rate.ToString("#\\%");
				}
				// Color bands: below 1 red, below 10 orange, below 50 yellow, otherwise white, so
				// 30 is yellow; zero and negative rates also fall into red.
				if (rune.rate < 1)
				{
					rate.SetTextColor(TextViewSetting.FontColor.Red);
				}
				else if (rune.rate < 10)
				{
                    rate.SetTextColor(TextViewSetting.FontColor.GaugeOrange2);
				}
                else if (rune.rate < 50)
                {
                    rate.SetTextColor(TextViewSetting.FontColor.Yellow);
                }
                else
                    rate.SetTextColor(TextViewSetting.FontColor.White);
                    
				name.text = string.Empty;
				description.text = string.Empty;
				description.SetTextColor(TextViewSetting.FontColor.White);

				// Atlases are assigned only when still empty, and both icon layers are hidden for
				// an empty slot.
				if (iconBack.atlas == null)
					iconBack.atlas = Model.Master.Rune.Atlas;
				iconBack.gameObject.SetActive(!(rune.id==0));

				if (iconFront.atlas == null)
					iconFront.atlas = Model.Master.Rune.Atlas;
				iconFront.gameObject.SetActive(!(rune.id==0));

                if (rune.artifact != null)
                {
                    slot.SetSprite(rune.SlotSprite);
                }

				// Id 0 is an empty slot: the name says normal or taboo slot depending on
				// isStability, and the description shows the equip rate; it returns before any
				// master lookup, so no InitIcon is sent.
				if (rune.id == 0)
				{
                    name.text = Localization.Get(rune.isStability?"RuneNormalSlot":"RuneTabooSlot");
                    if (!rune.isStability)
                        description.SetTextColor(TextViewSetting.FontColor.Red);
                    
					description.text = string.Format(Localization.Get("RuneEquipRate"), rune.equipRate.ToString("0"));
					return;
				}

				// Full mode shows name, skill description and the surrounding bound; icon-only
				// mode instead grays the base and colors the quantity when the rune cannot be
				// equipped.
				if(!isIconOnly)
				{
					name.text = rune.Master.name;

					if (rune.Master.skillId != 0)
					{
						description.text = rune.Master.Skill.description;
					}
					allBound.SetActive(true);
				}
				else
				{
					allBound.SetActive(false);
					iconBack.color = rune.canEquip ? Color.white : Color.gray;
					quantity.SetTextColor(rune.canEquip?TextViewSetting.FontColor.White:TextViewSetting.FontColor.Red2);
				}
				iconBack.SetSprite(rune.Master.BaseSprite);
				iconFront.SetSprite(rune.Master.IconSprite);

				// Disables the drag-drop container for this icon.
				if(container != null)
				{
					container.enabled = false;
				}
				GetController().SendMessage("InitIcon", this, SendMessageOptions.DontRequireReceiver);
			}

			public void SetQuantity(int num)
			{
				// Quantity text shows only above one, for example 3 becomes "x3", and 1 or less
				// gives an empty label.
				quantity.text = num > 1 ? "x" + num.ToString() : string.Empty;
			}

			/// <summary>
			/// Clicks play a sound and are forwarded only under the rune mount dialog or rune list
			/// controllers; other controllers get no reaction.
			/// </summary>
			public void OnClick()
			{
				if (GetController() is RuneMountDialogController ||
					GetController() is RuneListController)
				{
					SyAudio.PlaySystemSE("sys_shorttap");
					GetController().SendMessage("OnIconClick", this, SendMessageOptions.DontRequireReceiver);
				}
			}

		}

		public class RuneListItemView : ListViewBase
		{
			[SerializeField]
			private UISprite iconBack;
			[SerializeField]
			private UISprite iconFront;
			[SerializeField]
			private TextView name;
			[SerializeField]
			private TextView description;

			public override void UpdateView()
			{
			}

			/// <summary>
			/// The model here is a master Rune; the description is cleared first so a rune without
			/// a skill shows none.
			/// </summary>
			public override void UpdateWidget(Model.ModelBase model)
			{
				var rune = model as Model.Master.Rune;
				base.UpdateWidget(model);

				name.text = rune.name;
                description.text = string.Empty;
                if (rune.skillId != 0)
                {
                    description.text = rune.Skill.description;
                }

				iconBack.atlas = Model.Master.Rune.Atlas;
				iconBack.SetSprite(rune.BaseSprite);
				iconFront.atlas = Model.Master.Rune.Atlas;
				iconFront.SetSprite(rune.IconSprite);
			}
		}
	}
}
