/*
 * Holds a list of buff data and exposes virtual hooks; OnEquip calls RetrieveBuffs before walking
 * mStaticBuffs, so an override must fill that list first or Count throws on null.
 */
namespace Game
{
	using System.Collections.Generic;
	using UnityEngine;	

	public class BuffContainer : IAttributeModify
	{
		protected List<BuffData> mStaticBuffs;

		public BuffContainer()
		{
		}

		public virtual void ApplyAttribute()
		{
		}		

		public virtual void RetrieveBuffs()
		{
		}

		public virtual void OnEquip()
		{
			RetrieveBuffs();

			for (int i = 0; i < mStaticBuffs.Count; i++)
			{
			}
		}

		public virtual void OnRemove()
		{
			for (int i = 0; i < mStaticBuffs.Count; i++)
			{
			}
		}
	}
}
