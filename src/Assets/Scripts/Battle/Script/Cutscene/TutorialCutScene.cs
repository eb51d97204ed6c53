/*
 * Plays a scripted tutorial cutscene driven by a StateProcess that Update advances each frame.
 * Awake registers three states and parks the machine in SNone until Activate jumps to STransIn.
 * STransIn fades CutImage to black, calls Init halfway through to swap the live battle for four
 * pooled unit visuals, then hands over to STransOut. STransOut fades back in and runs a timed
 * sequence: a summoned unit sends effects that lift and remove the first three visuals, then aims
 * a beam and an explosion at the fourth. Early steps are keyed to CurStateElapsedTime, and later
 * ones are chained off LastFlagTime so they wait for tween callbacks.
 */
using UnityEngine;
using DG.Tweening;

namespace Game
{
    public class TutorialCutScene : MonoBehaviour
    {
        /// <summary>
        /// Trans1 to Trans4 are where the four staged visuals are placed; Trans5 is used both for
        /// the camera position and for the summoned unit's spot.
        /// </summary>
        public Transform Trans1;
        public Transform Trans2;
        public Transform Trans3;
        public Transform Trans4;
        public Transform Trans5;
        /// <summary>
        /// Full-screen image whose alpha is tweened to hide the scene swap; it is set to black with
        /// zero alpha before fading in.
        /// </summary>
        public UnityEngine.UI.Image CutImage;

        /// <summary>
        /// Filled by Init (visuals 1 to 4) and by STransOut (visual 5); they stay null until those
        /// steps run, so STransOut depends on Init having run first.
        /// </summary>
        protected UnitVisual _visual1;
        protected UnitVisual _visual2;
        protected UnitVisual _visual3;
        protected UnitVisual _visual4;
        protected UnitVisual _visual5;
        
        protected StateProcess _stateProcess = new StateProcess(false);
        
        void Awake()
        {
            RegisterStateFunctions();
        }

        void Update()
        {
            _stateProcess.Update();
        }
        
        public void Activate()
        {
            // Restarts the state machine in STransIn, so calling this again replays the sequence
            // from the fade-out.
            _stateProcess.Reset("STransIn");
        }

        public void Init()
        {
            // Stops each active skill object and particle effect parented under the pool, so
            // battle effects do not keep playing behind the cutscene.
            foreach (Transform child in ResourceCache.Pool.transform)
            {
                var obj1 = child.gameObject.GetComponent<SkillObj>();
                if (obj1 != null && obj1.gameObject.activeSelf)
                {
                    obj1.Stop();
                }
                
                var obj2 = child.gameObject.GetComponent<PP.PhantomParticle>();
                if (obj2 != null && obj2.gameObject.activeSelf)
                {
                    obj2.Stop();
                }
            }
            
            // Deactivates each original unit and its visual, and clears SyncToController on the
            // visual as well.
            foreach (var controller in GameManager.BattleMgr.OriUnits)
            {
                controller.Visual.SyncToController = false;
                controller.gameObject.SetActive(false);
                controller.Visual.gameObject.SetActive(false);
            }
            
            // The camera controller is marked Stopped and moved to Trans5, the spot where the
            // summoned unit later appears.
            GameManager.BattleMgr.CameraController.Stopped = true;
            GameManager.BattleMgr.CameraController.transform.position = Trans5.position;
            
            _visual1 = ResourceCache.Pool.GetObject("P1|none").GetComponent<UnitVisual>();
            _visual2 = ResourceCache.Pool.GetObject("P3|none").GetComponent<UnitVisual>();
            _visual3 = ResourceCache.Pool.GetObject("P5|none").GetComponent<UnitVisual>();
            _visual4 = ResourceCache.Pool.GetObject("E9|none").GetComponent<UnitVisual>();
            _visual1.SyncToController = false;
            _visual2.SyncToController = false;
            _visual3.SyncToController = false;
            _visual4.SyncToController = false;
            // Each visual sits DeadPosFix units above its anchor and copies the anchor's rotation;
            // for example, an anchor at y 0 with a DeadPosFix of 0.3 gives y 0.3.
            _visual1.transform.position = Trans1.position + Vector3.up * _visual1.DeadPosFix;
            _visual1.transform.rotation = Trans1.rotation;
            _visual2.transform.position = Trans2.position + Vector3.up * _visual2.DeadPosFix;
            _visual2.transform.rotation = Trans2.rotation;
            _visual3.transform.position = Trans3.position + Vector3.up * _visual3.DeadPosFix;
            _visual3.transform.rotation = Trans3.rotation;
            _visual4.transform.position = Trans4.position + Vector3.up * _visual4.DeadPosFix;
            _visual4.transform.rotation = Trans4.rotation;
            _visual1.gameObject.SetActive(true);
            _visual2.gameObject.SetActive(true);
            _visual3.gameObject.SetActive(true);
            _visual4.gameObject.SetActive(true);
            // Playing on layer 0 at normalized time 1 jumps to the end of the Death clip, so the
            // first three visuals appear already fallen; the fourth visual gets no such call.
            _visual1.Animator.Play("Base Layer.Death.Death", 0, 1f);
            _visual2.Animator.Play("Base Layer.Death.Death", 0, 1f);
            _visual3.Animator.Play("Base Layer.Death.Death", 0, 1f);
        }
        
        private void RegisterStateFunctions()
        {
            _stateProcess.RegisterState("SNone", SNone);
            _stateProcess.RegisterState("STransIn", STransIn);
            _stateProcess.RegisterState("STransOut", STransOut);
            // Starting in SNone keeps Update idle until Activate is called.
            _stateProcess.Reset("SNone");
        }
        
        /// <summary>
        /// Idle state that returns its own name, so the machine stays here.
        /// </summary>
        public string  SNone(StateProcess owner)
        {
            return "SNone";
        }
        
        public string STransIn(StateProcess owner)
        {
            // Flag(0) guards the fade setup, which takes alpha from 0 to 1 over 0.5 s.
            if (owner.Flag(0))
            {
                CutImage.gameObject.SetActive(true);
                CutImage.color = new Color(0, 0, 0, 0);
                CutImage.DOFade(1f, 0.5f);
            }
            
            // Once the screen is fully black after 0.5 s, Init swaps the scene while it is hidden;
            // Flag(1) guards the call.
            if (owner.CurStateElapsedTime > 0.5f && owner.Flag(1))
            {
                Init();
            }

            // After 0.8 s, which leaves 0.3 s of black following Init, control moves to STransOut.
            if (owner.CurStateElapsedTime > 0.8f)
            {
                return "STransOut";
            }
            
            return "STransIn";
        }
        
        /// <summary>
        /// Never returns another state name, so once entered the cutscene stays in this state. Each
        /// step below is guarded by its own Flag index. Timeline from entry: the fade-in runs from
        /// 0 to 1 s, the unit is summoned at 1.5 s, the emotion shows at 1.9 s, the first attack
        /// plays at 2.8 s and three effect balls launch at 3 s; everything after that waits on the
        /// tween chain.
        /// </summary>
        public string STransOut(StateProcess owner)
        {
            if (owner.Flag(0))
            {
                // Alpha is forced to 1 so the fade back in starts from full black, and the music
                // starts along with it.
                CutImage.color = new Color(0, 0, 0, 1);
                CutImage.DOFade(0f, 1f);
                SoundManager.PlayMusic("audio_bgm4|none", 1f, 0.5f, 0.5f);
                
            }

            if (owner.CurStateElapsedTime > 1.5f && owner.Flag(1))
            {
                // The summoned unit appears at Trans5, turned 180 degrees about Y, with a bright
                // shine and a summon effect at the same spot.
                _visual5 = ResourceCache.Pool.GetObject("P9|none").GetComponent<UnitVisual>();
                _visual5.Init(null, null, "S4");
                _visual5.transform.position = Trans5.position;
                _visual5.gameObject.SetActive(true);
                _visual5.DoBrightShine(1f, 0.3f);
                _visual5.transform.rotation = Quaternion.Euler(0, 180, 0);
                _visual5.InitEmotion();
                GameTool.ReleaseEffectAt("eft_summon|none", Trans5.position);
            }
            
            // Flag index 9 is used here, which leaves indices 4 to 8 free for the chained steps
            // below.
            if (owner.CurStateElapsedTime > 1.9f && owner.Flag(9))
            {
                _visual5.ShowEmotion("Cool");
            }
            
            if (owner.CurStateElapsedTime > 2.8f && owner.Flag(2))
            {
                _visual5.Animator.Play("Base Layer.Attacks.SpecialAttack1");
            }
            
            if (owner.CurStateElapsedTime > 3f && owner.Flag(3))
            {
                // Three matching chains, one per fallen visual. A ball flies from the summoned
                // unit's center to the target in 1 s. A sphere and the target then rise 8 units in
                // 1 s with OutCirc easing. At the top the sphere fades, an explosion plays and the
                // target is hidden.
                var ball1 = ResourceCache.Pool.GetObject("eft_rainbow_ball|none").GetComponent<PP.PhantomParticle>();
                ball1.transform.position = _visual5.CenterSlot.position;
                ball1.Reset();
                
                // The target position is read when this tween is created, while heavenPos is
                // computed inside the callback from the visual's position at that moment.
                ball1.transform.DOMove(_visual1.transform.position, 1f).OnComplete(()=>
                {
                    var sphere = ResourceCache.Pool.GetObject("eft_rainbow_sphere|none").GetComponent<PP.PhantomParticle>();
                    sphere.transform.position = _visual1.transform.position;
                    sphere.Reset();
                    ball1.Stop();
                    Vector3 heavenPos = _visual1.transform.position + Vector3.up * 8f;
                    sphere.transform.DOMove(heavenPos, 1f).SetEase(Ease.OutCirc);
                    _visual1.transform.DOMove(heavenPos, 1f).SetEase(Ease.OutCirc).OnComplete(() =>
                    {
                        sphere.StopSmoothly(0.2f);
                        var sphereExplode = ResourceCache.Pool.GetObject("eft_rainbow_sphere_explode|none").GetComponent<PP.PhantomParticle>();
                        sphereExplode.transform.position = _visual1.transform.position;
                        sphereExplode.Reset();
                        _visual1.gameObject.SetActive(false);
                    });
                });
                
                var ball2 = ResourceCache.Pool.GetObject("eft_rainbow_ball|none").GetComponent<PP.PhantomParticle>();
                ball2.transform.position = _visual5.CenterSlot.position;
                ball2.Reset();
                
                ball2.transform.DOMove(_visual2.transform.position, 1f).OnComplete(()=>
                {
                    var sphere = ResourceCache.Pool.GetObject("eft_rainbow_sphere|none").GetComponent<PP.PhantomParticle>();
                    sphere.transform.position = _visual2.transform.position;
                    sphere.Reset();
                    ball2.Stop();
                    Vector3 heavenPos = _visual2.transform.position + Vector3.up * 8f;
                    sphere.transform.DOMove(heavenPos, 1f).SetEase(Ease.OutCirc);
                    _visual2.transform.DOMove(heavenPos, 1f).SetEase(Ease.OutCirc).OnComplete(() =>
                    {
                        sphere.StopSmoothly(0.2f);
                        var sphereExplode = ResourceCache.Pool.GetObject("eft_rainbow_sphere_explode|none").GetComponent<PP.PhantomParticle>();
                        sphereExplode.transform.position = _visual2.transform.position;
                        sphereExplode.Reset();
                        _visual2.gameObject.SetActive(false);
                    });
                });
                
                var ball3 = ResourceCache.Pool.GetObject("eft_rainbow_ball|none").GetComponent<PP.PhantomParticle>();
                ball3.transform.position = _visual5.CenterSlot.position;
                ball3.Reset();
                
                ball3.transform.DOMove(_visual3.transform.position, 1f).OnComplete(()=>
                {
                    var sphere = ResourceCache.Pool.GetObject("eft_rainbow_sphere|none").GetComponent<PP.PhantomParticle>();
                    sphere.transform.position = _visual3.transform.position;
                    sphere.Reset();
                    ball3.Stop();
                    Vector3 heavenPos = _visual3.transform.position + Vector3.up * 8f;
                    sphere.transform.DOMove(heavenPos, 1f).SetEase(Ease.OutCirc);
                    _visual3.transform.DOMove(heavenPos, 1f).SetEase(Ease.OutCirc).OnComplete(() =>
                    {
                        sphere.StopSmoothly(0.2f);
                        var sphereExplode = ResourceCache.Pool.GetObject("eft_rainbow_sphere_explode|none").GetComponent<PP.PhantomParticle>();
                        sphereExplode.transform.position = _visual3.transform.position;
                        sphereExplode.Reset();
                        _visual3.gameObject.SetActive(false);

                        // Only the third chain calls Flag(4), about 2 s after the balls launch;
                        // the steps below measure their delays from LastFlagTime rather than from
                        // state entry.
                        owner.Flag(4);
                    });
                });
            }
            

            // The delays chain as follows: 0.6 s after flag 4, then 0.2 s, 0.3 s and 3 s after
            // each following flag, measured against LastFlagTime. If flag 4 fires near 5.0 s, the
            // loop attack starts after about 5.6 s, the beam after about 5.8 s, the explosion
            // after about 6.1 s and the death clip after about 9.1 s.
            if (owner.CurBool[4] && owner.CurStateElapsedTime-owner.LastFlagTime > 0.6f && owner.Flag(5))
            {
                _visual5.LookAtPos(_visual4.transform.position);
                // SpecialAttack2Bool is set true for the loop and cleared again when the death
                // clip plays in the last step.
                _visual5.Animator.Play("Base Layer.Attacks.SpecialAttack2_loop");
                _visual5.Animator.SetBool("SpecialAttack2Bool", true);
            }
            
            if (owner.CurBool[5] && owner.CurStateElapsedTime-owner.LastFlagTime > 0.2f && owner.Flag(6))
            {
                var six = ResourceCache.Pool.GetObject("eft_rainbow|none").GetComponent<PP.PhantomParticle>();
                six.Initialize();
                six.transform.position = _visual5.CenterSlot.position + Vector3.up * 2f;
                // The beam length is the distance from its origin, 2 units above the summoned
                // unit's center, to the fourth visual's center, plus 1. For a 9-unit gap, all
                // three line layers get a rope length of 10.
                float dis = (six.transform.position-_visual4.CenterSlot.position).magnitude;
                dis += 1f;
                // The beam aims 5 units above the target's center rather than straight at it.
                six.transform.LookAt(_visual4.CenterSlot.position + Vector3.up * 5f);
                var line1 = six.GetLayer("line_glow");
                line1.RendererData.RopeLength.ConstValue = dis;
                var line2 = six.GetLayer("line");
                line2.RendererData.RopeLength.ConstValue = dis;
                var line3 = six.GetLayer("line (1)");
                line3.RendererData.RopeLength.ConstValue = dis;
                GameManager.BattleMgr.CameraController.MoveTo(_visual4.transform.position, null, 3f);
                six.Reset();
            }
            
            if (owner.CurBool[6] && owner.CurStateElapsedTime-owner.LastFlagTime > 0.3f && owner.Flag(7))
            {
                // The explosion is placed 1 unit above the fourth visual's center and is handed
                // that visual.
                var explodeObj = ResourceCache.Pool.GetObject("DMExplode|none").GetComponent<DMExplode>();
                explodeObj.transform.position = _visual4.CenterSlot.position + Vector3.up;
                explodeObj.Activate(_visual4);
            }
            
            if (owner.CurBool[7] && owner.CurStateElapsedTime-owner.LastFlagTime > 3f && owner.Flag(8))
            {
                // Played without a normalized time, so the death clip starts from its beginning,
                // unlike the end-of-clip pose set in Init.
                _visual5.Animator.Play("Base Layer.Death.Death");
                _visual5.Animator.SetBool("SpecialAttack2Bool", false);
            }

            return "STransOut";
        }
    }
}
