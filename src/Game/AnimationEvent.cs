/*
 * Turns animation-event callbacks on a unit's visual object into combat actions on specific frames
 * of its clips. Handlers come in Attack/Hurt pairs for each unit kind. Attack handlers mostly push
 * the unit with DoImpact, play a sound and place a pooled effect. Hurt handlers mostly ask Visual
 * to run a hit check for a named skill. The int p comes from the event and picks a variant within
 * one clip. SlashRight, SlashLeft and OnMissileFireCommon build their hits or projectiles here
 * instead.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Scripting;
using Pathfinding;
using Pathfinding.Util;

namespace Game
{
	public class AnimationEvent : MonoBehaviour
	{
		/// <summary>
		/// Must be set before any event fires; most handlers dereference Visual and
		/// Visual.Controller without a null check.
		/// </summary>
		public UnitVisual		Visual;

		/// <summary>
		/// Read on each call, so every AnimSpeed-scaled value follows the visual's current speed:
		/// at AnimSpeed 1.5, a base of 25f becomes 37.5f.
		/// </summary>
		public float AnimSpeed
		{
			get
			{
				return Visual.AnimSpeed;
			}
		}

		/// <summary>
		/// Sets HurtFinished on the "SHurt" state looked up by name on the controller.
		/// </summary>
		public void OnHurtFinished()
		{
			SHurt state = Visual.Controller.GetState("SHurt") as SHurt;
			state.HurtFinished = true;
		}

		/// <summary>
		/// Returns before playing the sound when the visual has no controller, so a detached visual
		/// stays silent.
		/// </summary>
		public void SpearMan_Attack1(int p)
		{
			UnitController controller = Visual.Controller;

			if(controller == null)
			{
				return;
			}

			SoundManager.Play("audio_spear1|P3:P15");
			// DoImpact gets the visual's forward direction, a speed-scaled amount (25f ×
			// AnimSpeed) and a fixed 0.4f.
			controller.DoImpact(Visual.transform.forward, 25f*AnimSpeed, 0.4f);
		}

		public void SpearMan_Hurt1(int p)
		{
			UnitController controller = Visual.Controller;

			if(controller == null)
			{
				return;
			}

			// The arguments are the skill name, a numeric value, the hit direction, a speed-scaled
			// amount and a fixed value. The call's result is not used here.
			List<UnitController> hurts = Visual.CheckDoAttackHurt("Skill18", 1f, EHitDir.Forward, 30f*AnimSpeed, 0.2f);
			Skill18 skill18 = Visual.Controller.GetState("Skill18") as Skill18;
			// Each SpearMan hurt frame calls ConsumeSkill on the "Skill18" state once, after its
			// hit check.
			skill18.ConsumeSkill();
		}

		public void SpearMan_Attack2(int p)
		{
			UnitController controller = Visual.Controller;
			controller.DoImpact(controller.transform.forward, 30f*AnimSpeed, 0.2f);
			SoundManager.Play("audio_spear1|P3:P15");
		}

		public void SpearMan_Hurt2(int p)
		{
			List<UnitController> hurts = Visual.CheckDoAttackHurt("Skill18", 1.1f, EHitDir.Left, 20f*AnimSpeed, 0.2f);
			Skill18 skill18 = Visual.Controller.GetState("Skill18") as Skill18;
			skill18.ConsumeSkill();
		}

		public void SpearMan_Attack3(int p)
		{
			UnitController controller = Visual.Controller;
			controller.DoImpact(controller.transform.forward, 30f*AnimSpeed, 0.3f);
			SoundManager.Play("audio_spear3|P3:P15");
		}

		public void SpearMan_Hurt3(int p)
		{
			List<UnitController> hurts = Visual.CheckDoAttackHurt("Skill18", 1.3f, EHitDir.Forward, 90f*AnimSpeed, 0.2f);

			// The time slow needs at least one unit in the returned list; a null or empty list
			// skips it.
			if(hurts != null && hurts.Count > 0)
			{
				GameManager.BattleMgr.TimeSlow(0.5f, 0.2f);
			}

			Skill18 skill18 = Visual.Controller.GetState("Skill18") as Skill18;
			skill18.ConsumeSkill();
		}

		public void Ninja_Attack1(int p)
		{
			UnitController controller = Visual.Controller;
			SoundManager.Play("audio_sword_attack|P1:P17");

			if(controller == null)
			{
				return;
			}

			// Ninja attack frames clear ComboFinished and the matching hurt frames set it again,
			// so it stays false between the two.
			Visual.ComboFinished = false;
			controller.DoImpact(Visual.transform.forward, 50f * AnimSpeed, 0.2f);
		}

		public void Ninja_Hurt1(int p)
		{
			List<UnitController> hurts = Visual.CheckDoAttackHurt("Skill6", 0.8f, EHitDir.Right, 30f * AnimSpeed, 0.2f);
			Visual.ComboFinished = true;
		}

		public void Ninja_Attack2(int p)
		{
			UnitController controller = Visual.Controller;
			Visual.ComboFinished = false;
			controller.DoImpact(controller.transform.forward, 30f*AnimSpeed, 0.1f);
			SoundManager.Play("audio_sword_attack|P1:P17");
		}

		public void Ninja_Hurt2(int p)
		{
			List<UnitController> hurts = Visual.CheckDoAttackHurt("Skill6", 1f, EHitDir.Left, 25f*AnimSpeed, 0.1f);
			Visual.ComboFinished = true;
		}

		public void Ninja_Attack3(int p)
		{
			UnitController controller = Visual.Controller;
			Visual.ComboFinished = false;

			// p 0 and p 1 differ only in the last DoImpact value (0.1f against 0.4f). Any other p
			// only clears ComboFinished.
			if(p == 0)
			{
				controller.DoImpact(controller.transform.forward, 40f*AnimSpeed, 0.1f);
				SoundManager.Play("audio_sword_attack|P1:P17");
			}
			else if(p == 1)
			{
				controller.DoImpact(controller.transform.forward, 40f*AnimSpeed, 0.4f);
				SoundManager.Play("audio_sword_attack|P1:P17");
			}
		}

		public void Ninja_Hurt3(int p)
		{
			UnitController controller = Visual.Controller;

			// Three hit frames share this handler. Only p == 2 restores ComboFinished, so the flag
			// stays false through the first two hits of the third attack.
			if(p == 0)
			{
				List<UnitController> hurts = Visual.CheckDoAttackHurt("Skill6", 0.6f, EHitDir.Right, 15f*AnimSpeed, 0.1f);
			}
			else if(p == 1)
			{
				List<UnitController> hurts = Visual.CheckDoAttackHurt("Skill6", 0.6f, EHitDir.Right, 25f*AnimSpeed, 0.2f);
			}
			else if(p == 2)
			{
				List<UnitController> hurts = Visual.CheckDoAttackHurt("Skill6", 0.8f, EHitDir.Right, 12f*AnimSpeed, 0.2f);
				Visual.ComboFinished = true;
			}
		}

		public void SwordsMan_Attack1(int p)
		{
			UnitController controller = Visual.Controller;

			if(controller == null)
			{
				return;
			}

			// The push runs only for p == 0, but the sound plays for any p once a controller
			// exists.
			if(p == 0)
			{
				if(controller != null)
				{
					controller.DoImpact(Visual.transform.forward, 25f*AnimSpeed, 0.4f);
				}
			}

			SoundManager.Play("audio_sword2|P5:P16");
		}

		public void SwordsMan_Hurt1(int p)
		{
			UnitController controller = Visual.Controller;

			if(controller == null)
			{
				return;
			}

			// p == 0 gives the stronger hit (30f × AnimSpeed, 0.2f); any other p gives 10f ×
			// AnimSpeed and 0.1f.
			if(p == 0)
			{
				List<UnitController> hurts = Visual.CheckDoAttackHurt("Skill28", 0.6f, EHitDir.Right, 30f*AnimSpeed, 0.2f);
			}
			else
			{
				List<UnitController> hurts = Visual.CheckDoAttackHurt("Skill28", 0.6f, EHitDir.Right, 10f*AnimSpeed, 0.1f);
			}
		}

		public void SwordsMan_Attack2(int p)
		{
			UnitController controller = Visual.Controller;
			if(p == 0)
			{
				controller.DoImpact(controller.transform.forward, 30f*AnimSpeed, 0.3f);
			}
			else
			{
				controller.DoImpact(controller.transform.forward, 40f*AnimSpeed, 0.1f);
			}
			SoundManager.Play("audio_sword1|P5:P16");
		}

		public void SwordsMan_Hurt2(int p)
		{
			UnitController controller = Visual.Controller;
			if(p == 0)
			{
				List<UnitController> hurts = Visual.CheckDoAttackHurt("Skill28", 0.6f, EHitDir.Left, 40f*AnimSpeed, 0.2f);
			}
			else
			{
				// Passes an unscaled -1f and 0f, the same pair that Enemy_Hurt_Common uses.
				List<UnitController> hurts = Visual.CheckDoAttackHurt("Skill28", 0.7f, EHitDir.Left, -1f, 0f);
			}
		}

		public void SwordsMan_Attack3(int p)
		{
			UnitController controller = Visual.Controller;
			controller.DoImpact(controller.transform.forward, 50f*AnimSpeed, 0.3f);
			SoundManager.Play("audio_sword3|P5:P16");
		}

		public void SwordsMan_Hurt3(int p)
		{
			UnitController controller = Visual.Controller;

			List<UnitController> hurts = Visual.CheckDoAttackHurt("Skill28", 1.4f, EHitDir.Right, 60f*AnimSpeed, 0.2f);
		}

		public void Sorceress_Attack1(int p)
		{
			UnitController controller = Visual.Controller;

			if(controller == null)
			{
				return;
			}

			// All Sorceress handlers do nothing unless the unit's SoulId is "S4".
			if(controller.Data.SoulId != "S4")
			{
				return;
			}

			controller.DoImpact(Visual.transform.forward, 25f*AnimSpeed, 0.4f);
			// The pooled punch effect is placed at the visual's CenterSlot. The first two attacks
			// face it opposite the visual's forward; the third faces it along forward.
			SnowPunchController snow = ResourceCache.Pool.GetObject("eft_snow_punch1|Skill42", true).GetComponent<SnowPunchController>();
			snow.transform.position = Visual.CenterSlot.transform.position;
			snow.transform.rotation = Quaternion.LookRotation(-Visual.transform.forward);
			snow.Activate();
		}

		public void Sorceress_Hurt1(int p)
		{
			UnitController controller = Visual.Controller;

			if(controller == null)
			{
				return;
			}

			if(controller.Data.SoulId != "S4")
			{
				return;
			}

			// CheckDoMagicPunchHurt takes an extra number and an explosion effect name. Across the
			// three Sorceress hits that number is 60f, 270f and 30f.
			List<UnitController> hurts = Visual.CheckDoMagicPunchHurt("Skill42", 1f, 60f, "eft_missile_snow_explode|Skill42", EHitDir.Right, 10f*AnimSpeed, 0.1f);
		}

		public void Sorceress_Attack2(int p)
		{
			UnitController controller = Visual.Controller;

			if(controller.Data.SoulId != "S4")
			{
				return;
			}

			controller.DoImpact(controller.transform.forward, 30f*AnimSpeed, 0.3f);
			SnowPunchController snow = ResourceCache.Pool.GetObject("eft_snow_punch2|Skill42", true).GetComponent<SnowPunchController>();
			snow.transform.position = Visual.CenterSlot.transform.position;
			snow.transform.rotation = Quaternion.LookRotation(-Visual.transform.forward);
			snow.Activate();
		}

		public void Sorceress_Hurt2(int p)
		{
			UnitController controller = Visual.Controller;

			if(controller.Data.SoulId != "S4")
			{
				return;
			}

			List<UnitController> hurts = Visual.CheckDoMagicPunchHurt("Skill42", 1.1f, 270f, "eft_missile_snow_explode|Skill42", EHitDir.Left, 40f*AnimSpeed, 0.2f);
		}

		public void Sorceress_Attack3(int p)
		{
			UnitController controller = Visual.Controller;

			if(controller.Data.SoulId != "S4")
			{
				return;
			}

			controller.DoImpact(controller.transform.forward, 50f*AnimSpeed, 0.3f);
			SnowPunchController snow = ResourceCache.Pool.GetObject("eft_snow_punch3|Skill42", true).GetComponent<SnowPunchController>();
			snow.transform.position = Visual.CenterSlot.transform.position;
			snow.transform.rotation = Quaternion.LookRotation(Visual.transform.forward);
			snow.Activate();
		}

		public void Sorceress_Hurt3(int p)
		{
			UnitController controller = Visual.Controller;

			if(controller.Data.SoulId != "S4")
			{
				return;
			}

			List<UnitController> hurts = Visual.CheckDoMagicPunchHurt("Skill42", 1.8f, 30f, "eft_missile_snow_explode|Skill42", EHitDir.Forward, 60f*AnimSpeed, 0.2f);
		}

		public void Knight_Attack1(int p)
		{
			UnitController controller = Visual.Controller;

			if(controller == null)
			{
				return;
			}

			controller.DoImpact(Visual.transform.forward, 25f*AnimSpeed, 0.4f);
			SoundManager.Play("audio_sword_attack3|P18:P19");
		}

		public void Knight_Hurt1(int p)
		{
			List<UnitController> hurts = Visual.CheckDoAttackHurt("Skill58", 1f, EHitDir.Forward, 30f*AnimSpeed, 0.2f);
		}

		public void Knight_Attack2(int p)
		{
			UnitController controller = Visual.Controller;
			controller.DoImpact(controller.transform.forward, 30f*AnimSpeed, 0.2f);
			SoundManager.Play("audio_sword_attack3|P18:P19");
		}

		public void Knight_Hurt2(int p)
		{
			List<UnitController> hurts = Visual.CheckDoAttackHurt("Skill58", 1.1f, EHitDir.Left, 20f*AnimSpeed, 0.2f);
		}

		public void Knight_Attack3(int p)
		{
			UnitController controller = Visual.Controller;
			controller.DoImpact(controller.transform.forward, 30f*AnimSpeed, 0.2f);
			SoundManager.Play("audio_sword_attack2|P18:P19");
		}

		public void Knight_Hurt3(int p)
		{
			List<UnitController> hurts = Visual.CheckDoAttackHurt("Skill58", 1.4f, EHitDir.Forward, 30f*AnimSpeed, 0.2f);
		}

		public void Berserker_Attack1(int p)
		{
			UnitController controller = Visual.Controller;

			controller.DoImpact(Visual.transform.forward, 25f*AnimSpeed, 0.4f);
			// DoShine(1f) runs before the fire punch effect is spawned. The fire effect is driven
			// through the same SnowPunchController component as the snow punches.
			Visual.DoShine(1f);
			SnowPunchController snow = ResourceCache.Pool.GetObject("eft_fire_punch1|Skill69", true).GetComponent<SnowPunchController>();
			snow.transform.position = Visual.CenterSlot.transform.position;
			snow.transform.rotation = Quaternion.LookRotation(-Visual.transform.forward);
			snow.Activate();
		}

		public void Berserker_Hurt1(int p)
		{
			// Hurt1 and Hurt2 pass -1f as the third argument; only Hurt3 passes 60f.
			List<UnitController> hurts = Visual.CheckDoFirePunchHurt("Skill69", 1f, -1f, "eft_fire_explode|Skill69", EHitDir.Forward, 20f*AnimSpeed, 0.3f);
		}

		public void Berserker_Attack2(int p)
		{
			UnitController controller = Visual.Controller;

			Visual.DoShine(1f);
			controller.DoImpact(controller.transform.forward, 30f*AnimSpeed, 0.3f);

			SnowPunchController snow = ResourceCache.Pool.GetObject("eft_fire_punch1|Skill69", true).GetComponent<SnowPunchController>();
			snow.transform.position = Visual.CenterSlot.transform.position;
			snow.transform.rotation = Quaternion.LookRotation(-Visual.transform.forward);
			snow.Activate();
		}

		public void Berserker_Hurt2(int p)
		{
			List<UnitController> hurts = Visual.CheckDoFirePunchHurt("Skill69", 1f, -1f, "eft_fire_explode|Skill69", EHitDir.Forward, 20f*AnimSpeed, 0.3f);
		}

		public void Berserker_Attack3(int p)
		{
			UnitController controller = Visual.Controller;

			Visual.DoShine(1f);
			controller.DoImpact(controller.transform.forward, 50f*AnimSpeed, 0.3f);

			SnowPunchController snow = ResourceCache.Pool.GetObject("eft_fire_punch2|Skill69", true).GetComponent<SnowPunchController>();
			snow.transform.position = Visual.CenterSlot.transform.position;
			snow.transform.rotation = Quaternion.LookRotation(-Visual.transform.forward);
			snow.Activate();
		}

		public void Berserker_Hurt3(int p)
		{
			List<UnitController> hurts = Visual.CheckDoFirePunchHurt("Skill69", 1f, 60f, "eft_fire_explode|Skill69", EHitDir.Forward, 20f*AnimSpeed, 0.3f);
		}

		/// <summary>
		/// Has an empty body, so an event bound to it has no effect.
		/// </summary>
		public void Archer_JumpShot(int p)
		{
		}

		public void Brute_Attack1(int p)
		{
			UnitController controller = Visual.Controller;
			controller.DoImpact(Visual.transform.forward, 35f*AnimSpeed, 0.4f);
			Visual.DoShine(1f);
			SnowPunchController snow = ResourceCache.Pool.GetObject("eft_red_fire_punch1|Skill77", true).GetComponent<SnowPunchController>();
			snow.transform.position = Visual.CenterSlot.transform.position;
			snow.transform.rotation = Quaternion.LookRotation(-Visual.transform.forward);
			snow.Activate();
		}

		public void Brute_Hurt1(int p)
		{
			// Brute hits use CheckDoRedFirePunchHurt with the tornado explosion effect. Hurt2
			// passes the largest scaled amount in the file (100f × AnimSpeed).
			List<UnitController> hurts = Visual.CheckDoRedFirePunchHurt("Skill77", 0.6f, -1f, "eft_tornado_explode|Skill77", EHitDir.Forward, 30f*AnimSpeed, 0.3f);
		}

		public void Brute_Attack2(int p)
		{
			UnitController controller = Visual.Controller;
			Visual.DoShine(1f);
			controller.DoImpact(controller.transform.forward, 40f*AnimSpeed, 0.3f);
			SnowPunchController snow = ResourceCache.Pool.GetObject("eft_red_fire_punch2|Skill77", true).GetComponent<SnowPunchController>();
			snow.transform.position = Visual.CenterSlot.transform.position;
			snow.transform.rotation = Quaternion.LookRotation(-Visual.transform.forward);
			snow.Activate();
		}

		public void Brute_Hurt2(int p)
		{
			List<UnitController> hurts = Visual.CheckDoRedFirePunchHurt("Skill77", 0.8f, 60f, "eft_tornado_explode|Skill77", EHitDir.Forward, 100f*AnimSpeed, 0.3f);
		}

		public void Brute_Attack3(int p)
		{
			// Unlike the first two Brute attacks, no effect is spawned here; the third attack's
			// visual and damage come from Brute_Hurt3.
			Visual.DoShine(1f);
			UnitController controller = Visual.Controller;
			controller.DoImpact(controller.transform.forward, 80f*AnimSpeed, 0.3f);
		}

		public void Brute_Hurt3(int p)
		{
			BruteExplodeController explode = ResourceCache.Pool.GetObject("eft_brute_explode|Skill77", true).GetComponent<BruteExplodeController>();
			// The explosion is placed 8 units ahead of the visual: a visual at (0,0,0) facing +z
			// puts it at (0,0,8).
			explode.transform.position = Visual.transform.position + Visual.transform.forward * 8f;

			UnitController controller = Visual.Controller;
			SkillData skillData = controller.Data.SkillMgr.GetSkillData("Skill77", false);

			// Skill77 data and the owning controller are handed to the explosion in one Activate
			// call.
			explode.Activate(skillData, controller);
		}

		public void SlashRight(int p)
		{
			UnitController controller = Visual.Controller;

			// Runs only for prefab "P22" with a living current target while the controller's state
			// is "Skill80"; otherwise nothing spawns and no damage is dealt.
			if(controller == null || controller.Data.PrefId != "P22" || controller.CurTarget == null || controller.CurTarget.IsDead)
			{
				return;
			}

			if(controller.mStateProcess.CurrentState != "Skill80")
			{
				return;
			}

			PP.PhantomParticle slashWind = ResourceCache.Pool.GetObject("eft_slash_right|Skill80", true).GetComponent<PP.PhantomParticle>();
			// The wind effect sits 3 units in front of the unit's center slot, facing its forward.
			slashWind.transform.position = controller.Visual.CenterSlot.position + controller.Visual.transform.forward * 3f;
			slashWind.transform.rotation = Quaternion.LookRotation(controller.Visual.transform.forward);
			slashWind.Reset();

			// One random height between 25 and 40 sets both how far the blade starts from the
			// target and the height of its sprites.
			float slashHeight = UnityEngine.Random.Range(25f, 40f);

			Vector3 dist = controller.CurTarget.VisualPos - Visual.transform.position;
			// The target's center is shifted by up to 2 units either way along the
			// attacker-to-target line.
			Vector3 targetCenterPos = controller.CurTarget.Visual.CenterSlot.position + dist.normalized * UnityEngine.Random.Range(-2f, 2f);

			PP.PhantomParticle slash1 = ResourceCache.Pool.GetObject("eft_slash_sword_red|Skill80", true).GetComponent<PP.PhantomParticle>();
			// The blade starts to the visual's left of the target by 0.8 × height (24 units for
			// height 30). It points toward the visual's right with a random vertical tilt of up to
			// ±0.3, so its path crosses the target.
			slash1.transform.position = targetCenterPos - Visual.transform.right * slashHeight * 0.8f;
			slash1.transform.rotation = Quaternion.LookRotation(Visual.transform.right + Vector3.up * UnityEngine.Random.Range(-0.3f, 0.3f));
			slash1.Reset();

			PP.PPLayer layer = slash1.GetLayer("sword");
			// Sprite heights are height / 20 × 0.5, or × 0.55 for flash and dissolve_black: height
			// 30 gives 0.75 and 0.825.
			layer.RendererData.SpriteHeight.ConstValue = slashHeight / 20f * 0.5f;
			PP.PPLayer layer2 = slash1.GetLayer("dark");
			layer2.RendererData.SpriteHeight.ConstValue = slashHeight / 20f * 0.5f;
			PP.PPLayer layer3 = slash1.GetLayer("flash");
			layer3.RendererData.SpriteHeight.ConstValue = slashHeight / 20f * 0.55f;
			PP.PPLayer layer4 = slash1.GetLayer("dissolve_red");
			layer4.RendererData.SpriteHeight.ConstValue = slashHeight / 20f * 0.5f;
			PP.PPLayer layer5 = slash1.GetLayer("dissolve_black");
			layer5.RendererData.SpriteHeight.ConstValue = slashHeight / 20f * 0.55f;

			List<UnitController> hurts1 = new List<UnitController>();
			RaycastHit[] hits1;
			Ray playerRay1 = new Ray(slash1.transform.position, slash1.transform.forward);
			// Casts along the blade's direction for 50 units, on the unit layer only, with trigger
			// colliders included.
			hits1 = Physics.RaycastAll (playerRay1, 50f, 1 << GameDef.UnitLayer, QueryTriggerInteraction.Collide);

			if (hits1 != null && hits1.Length > 0) {
				for (int i = 0; i < hits1.Length; i++) {
					UnitVisual hero1 = hits1 [i].collider.gameObject.GetComponent<UnitVisual> ();

					// A hit whose tag matches this object's tag is skipped, so units sharing the
					// caster's tag are not hurt.
					if (hero1.tag == gameObject.tag) {
						continue;
					}

					hurts1.Add (hero1.Controller);
				}
			}

			for (int i = 0; i < hurts1.Count; i++) {
				UnitController item = hurts1 [i];
				// Damage is computed separately for each target from the Skill80 skill data.
				int damage = Visual.Controller.Data.SkillMgr.GetSkillData ("Skill80", false).CalculateDamage (item);

				item.Hurt(controller, damage, slash1.transform.forward, "eft_hit_blood|Battle", EHitDir.Left, -1f, 0.4f, string.Empty, false);
			}
		}

		public void SlashLeft(int p)
		{
			UnitController controller = Visual.Controller;

			if(controller == null || controller.Data.PrefId != "P22" || controller.CurTarget == null || controller.CurTarget.IsDead)
			{
				return;
			}

			if(controller.mStateProcess.CurrentState != "Skill80")
			{
				return;
			}

			PP.PhantomParticle slashWind = ResourceCache.Pool.GetObject("eft_slash_left|Skill80", true).GetComponent<PP.PhantomParticle>();
			slashWind.transform.position = controller.Visual.CenterSlot.position + controller.Visual.transform.forward * 3f;
			slashWind.transform.rotation = Quaternion.LookRotation(controller.Visual.transform.forward);
			slashWind.Reset();

			float slashHeight = UnityEngine.Random.Range(25f, 40f);

			Vector3 dist = controller.CurTarget.VisualPos - Visual.transform.position;
			Vector3 targetCenterPos = controller.CurTarget.Visual.CenterSlot.position + dist.normalized * UnityEngine.Random.Range(-2f, 2f);

			PP.PhantomParticle slash1 = ResourceCache.Pool.GetObject("eft_slash_sword_red|Skill80", true).GetComponent<PP.PhantomParticle>();
			// Mirrors SlashRight: the blade starts to the visual's right of the target and points
			// toward its left.
			slash1.transform.position = targetCenterPos + Visual.transform.right * slashHeight * 0.8f;
			slash1.transform.rotation = Quaternion.LookRotation(-Visual.transform.right + Vector3.up * UnityEngine.Random.Range(-0.3f, 0.3f));
			slash1.Reset();

			PP.PPLayer layer = slash1.GetLayer("sword");
			layer.RendererData.SpriteHeight.ConstValue = slashHeight / 20f * 0.5f;
			PP.PPLayer layer2 = slash1.GetLayer("dark");
			layer2.RendererData.SpriteHeight.ConstValue = slashHeight / 20f * 0.5f;
			PP.PPLayer layer3 = slash1.GetLayer("flash");
			layer3.RendererData.SpriteHeight.ConstValue = slashHeight / 20f * 0.55f;
			PP.PPLayer layer4 = slash1.GetLayer("dissolve_red");
			layer4.RendererData.SpriteHeight.ConstValue = slashHeight / 20f * 0.5f;
			PP.PPLayer layer5 = slash1.GetLayer("dissolve_black");
			layer5.RendererData.SpriteHeight.ConstValue = slashHeight / 20f * 0.55f;

			List<UnitController> hurts2 = new List<UnitController>();
			RaycastHit[] hits2;
			Ray playerRay2 = new Ray(slash1.transform.position, slash1.transform.forward);
			hits2 = Physics.RaycastAll (playerRay2, 50f, 1 << GameDef.UnitLayer, QueryTriggerInteraction.Collide);

			if (hits2 != null && hits2.Length > 0) {
				for (int i = 0; i < hits2.Length; i++) {
					UnitVisual hero2 = hits2 [i].collider.gameObject.GetComponent<UnitVisual> ();

					if (hero2.tag == gameObject.tag) {
						continue;
					}

					hurts2.Add (hero2.Controller);
				}
			}

			for (int i = 0; i < hurts2.Count; i++) {
				UnitController item = hurts2 [i];
				int damage = Visual.Controller.Data.SkillMgr.GetSkillData ("Skill80", false).CalculateDamage (item);

				// Passes EHitDir.Left, -1f and 0.4f to Hurt, the same values SlashRight passes.
				item.Hurt(controller, damage, slash1.transform.forward, "eft_hit_blood|Battle", EHitDir.Left, -1f, 0.4f, string.Empty, false);
			}
		}

		public void Enemy_Hurt_Common(int p)
		{
			// p 0 maps to Left, p 1 to Right, and any other value keeps Forward.
			EHitDir dir = EHitDir.Forward;

			if(p == 0)
			{
				dir = EHitDir.Left;
			}
			else if(p == 1)
			{
				dir = EHitDir.Right;
			}

			// The result is ignored, and -1f and 0f are passed unscaled by AnimSpeed.
			Visual.CheckDoAttackHurt("Skill9", 1f, dir, -1f, 0f);
		}

		public void OnMissileFireCommon()
		{
			GameObject missile1 = null;

			// The projectile is chosen by PrefId first. SoulId "S8" is checked only when none of
			// the listed PrefIds match.
			if(Visual.Controller.Data.PrefId == "E15")
			{
				missile1 = ResourceCache.Pool.GetObject("eft_missile_witch_doctor|E15", true);
			}
			else if(Visual.Controller.Data.PrefId == "E8")
			{
				missile1 = ResourceCache.Pool.GetObject("eft_missile_arrow|E8", true);
			}
			else if(Visual.Controller.Data.PrefId == "E17")
			{
				missile1 = ResourceCache.Pool.GetObject("eft_fire_ball2|E17", true);
			}
			else if(Visual.Controller.Data.PrefId == "E24")
			{
				missile1 = ResourceCache.Pool.GetObject("eft_missile_arrow|E24", true);
			}
			else if(Visual.Controller.Data.PrefId == "E29")
			{
				missile1 = ResourceCache.Pool.GetObject("eft_missile_arrow_magic|E29", true);
			}
			else if(Visual.Controller.Data.PrefId == "E28")
			{
				missile1 = ResourceCache.Pool.GetObject("eft_missile_arrow_frozen|E28", true);
				// E28's missile also gets a freeze buff at level 1. Its CollisionParty is set here
				// and set again to the same tag below.
				MissileController controller = missile1.GetComponent<MissileController>();
				controller.CollisionParty = Visual.Controller.EnemyTag;
				controller.BuffName = "BuffFreeze";
				controller.BuffLevel = 1;
			}
			else if(Visual.Controller.Data.SoulId == "S8")
			{
				missile1 = ResourceCache.Pool.GetObject("eft_missile_arrow2|Skill59", true);
			}

			MissileController missile1Controller = missile1.GetComponent<MissileController>();
			Vector3 weaponPos = Visual.WeaponSlot.transform.position;

			if(Visual.Controller.Data.SoulId == "S8")
			{
				// S8 shots start 1.4 units to the visual's left of the weapon slot.
				weaponPos -= Visual.transform.right * 1.4f;
			}

			missile1Controller.transform.position = weaponPos;
			missile1Controller.CollisionParty = Visual.Controller.EnemyTag;
			Vector3 forward = Visual.transform.forward;
			// The missile faces the visual's forward at launch, whatever the current target's
			// position.
			missile1Controller.transform.rotation = Quaternion.LookRotation(forward);

			// S8 missiles carry Skill59 data; every other missile carries Skill9 data.
			if(Visual.Controller.Data.SoulId == "S8")
			{
				missile1Controller.Activate(Visual.Controller.Data.SkillMgr.GetSkillData("Skill59", false), true);
			}
			else
			{
				missile1Controller.Activate(Visual.Controller.Data.SkillMgr.GetSkillData("Skill9", false), true);
			}
		}
	}
}
