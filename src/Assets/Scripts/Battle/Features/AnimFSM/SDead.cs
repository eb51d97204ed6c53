/*
 * Handles a unit's death, which never ends once entered. On entry it hides the health bar, plays
 * the death clip, disables RVO and may slow time. It can also burst the body into particles, then
 * removes the unit from the battle manager and destroys the controller. After that it detaches the
 * visual from the controller and may drop a heart pickup. Updates always return SDead. After 4
 * seconds of state time the visual sinks, and after 7 seconds (when owner flag 0 is set) both
 * objects are deactivated. SCanBeInterrupt returns false, so no other state can replace it.
 */
using DG.Tweening;
using PP;
using UnityEngine;
namespace Game
{

    public class SDead : SState
    {
        public const string ANIM_DEAD = "Base Layer.Death.Death";
        /// <summary>
        /// Set before entering. The explosion runs only when this is true and IsBreakable agrees.
        /// </summary>
        public bool Exlode = false;

        /// <summary>
        /// Both positions are written on entry: the visual's position, and a point 1 unit below it.
        /// </summary>
        protected Vector3 _oriPos;
        protected Vector3 _endPos;

        public SDead(UnitController controller, StateProcess owner)
            : base(owner, controller, "SDead")
        {
        }

        public bool IsBreakable()
        {
            // Units tagged Party1 never explode while the battle manager is in its tutorial; every
            // other case may explode.
            if (GameManager.BattleMgr.InTutorial && mC.tag == GameDef.Party1Tag)
            {
                return false;
            }
            return true;
        }

        void DoExplode()
        {
            // Units tagged Party2 add a time slow of 0.4, 0.5 on top of any slow started on entry.
            SoundManager.Play("audio_blood_explode|Common");
            if (mC.tag == GameDef.Party2Tag)
            {
                GameManager.BattleMgr.TimeSlow(0.4f, 0.5f);
            }

            PhantomParticle p = ResourceCache.Pool.GetObject("eft_break_body|Battle", true).GetComponent<PhantomParticle>();
            var layers = p.Layers;
            // Each particle layer gets the body renderer's material, so the pooled fragments
            // render with the dying unit's own material.
            for (int i = 0; i < layers.Count; i++)
            {
                layers[i].Mat = mC.Visual.BodyRenderer.material;
            }

            mC.Visual.StopShine();
            p.Initialize(true);
            p.transform.rotation = Quaternion.LookRotation(mC.Visual.transform.forward);
            p.transform.position = mC.transform.position;
            p.Reset();

            // Hiding the visual here means the first update takes its early branch and deactivates
            // the controller object too.
            mC.Visual.gameObject.SetActive(false);

            GameTool.ReleaseEffectAt("eft_break_blood|Battle", mC.Visual.CenterSlot.position, Quaternion.identity);
            // The ground decal sits 0.08 units above the visual's feet and faces opposite the
            // unit's forward direction.
            GameTool.ReleaseEffectAt("eft_break_blood_ground|Battle", mC.Visual.transform.position + Vector3.up * 0.08f, Quaternion.LookRotation(-mC.Visual.transform.forward));
            EZCameraShake.CameraShaker.Instance.StartShake(1.2f, 16, 0f, 0f, 0.2f);
        }

        public override void SStateEnter(string prevState)
        {
            mC.Visual.Hpbar.gameObject.SetActive(false);
            mC.Visual.Animator.Play(ANIM_DEAD, 0, 0f);

            mC.RVO.enabled = false;

            // The counts are read before RemoveUnit below. A Party1 unit dying while Party1 has
            // more than one member gets a slow of 0.2, 1. Otherwise, any unit dying while Party1
            // has exactly one member gets 0.8, 0.1. In all other cases time is not slowed.
            if (mC.tag == GameDef.Party1Tag && GameManager.BattleMgr.Party1.Count > 1)
            {
                GameManager.BattleMgr.TimeSlow(0.2f, 1f);
            }
            else if (GameManager.BattleMgr.Party1.Count == 1)
            {
                GameManager.BattleMgr.TimeSlow(0.8f, 0.1f);
            }

            if (Exlode && IsBreakable())
            {
                DoExplode();
            }

            // Removal and destruction happen before the sink setup, and the lines after still read
            // mC.Visual and mC.Data.
            GameManager.BattleMgr.RemoveUnit(mC);
            mC.Destroy(UnitController.EDestroy.Dead);

            _oriPos = mC.Visual.transform.position;
            _endPos = _oriPos - Vector3.up * 1f;
            // With syncing off, the visual stays put as the controller is destroyed, and the
            // DeadPosFix offset and the sinking in update are not overwritten.
            mC.Visual.SyncToController = false;
            mC.Visual.transform.position = mC.Visual.transform.position + Vector3.up * mC.Visual.DeadPosFix;
            mC.Visual.DisableShadow();
            if (mC.Data.DropHeart)
            {
                // The heart effect spawns 3 units above the controller position and is activated
                // at once.
                PhantomParticle heart = GameTool.ReleaseEffectAt("eft_heart|Battle", mC.transform.position + Vector3.up * 3f);
                heart.GetComponent<HeartItemObj>().Activate();
            }
        }

        public override bool SCanBeInterrupt(string goalState)
        {
            return false;
        }

        public override string SStateUpdate(StateProcess owner)
        {
            // This branch is taken after an explosion hid the visual, and deactivating the
            // controller is all that remains.
            if (!mC.Visual.gameObject.activeSelf)
            {
                mC.gameObject.SetActive(false);
                return "SDead";
            }

            // The timing uses the owner's elapsed time for the current state, not a local timer.
            // From 4 s on, the visual drops 4 units per second.
            if (owner.CurStateElapsedTime > 4f)
            {
                mC.Visual.transform.position -= Vector3.up * 4f * Time.deltaTime;
            }

            // Both objects are deactivated only when more than 7 s have passed and owner.Flag(0)
            // also returns true.
            if (owner.CurStateElapsedTime > 7f && owner.Flag(0))
            {
                mC.Visual.gameObject.SetActive(false);
                mC.gameObject.SetActive(false);
            }
            return "SDead";
        }
    }
}
