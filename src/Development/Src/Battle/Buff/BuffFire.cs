/*
 * Burning buff that keeps a pooled fire effect on the unit and, once per second, deals damage
 * credited to the sender using param1 as power, until Life seconds pass.
 */
using UnityEngine;

namespace Game
{
    public class BuffFire : BuffBase
    {
        protected PP.PhantomParticle _effect;
        protected float _elapsedTime;
        protected float _checkTime;

        public BuffFire(UnitController uc, BuffData data, UnitController sender)
            : base(uc, data, sender)
        {
        }

        public override void ApplyAttribute(UnitAttribute attr)
        {
        }

        public override void Initialize()
        {
            _effect = ResourceCache.Pool.GetObject("eft_buff_fire|Skill20:Item7:Skill69:BornBuffFireAdd", true).GetComponent<PP.PhantomParticle>();
            _effect.transform.position = _controller.VisualPos;
            _effect.Reset();
            _checkTime = 0f;
        }

        public override void Reset()
        {
            // Reapplying restarts the lifetime and the effect but leaves the tick timer running,
            // so the one-second spacing between ticks is kept.
            _elapsedTime = 0f;
            _effect.Reset();
        }

        public override bool Update()
        {
            _effect.transform.position = _controller.VPos;
            _elapsedTime += Time.deltaTime;
            _checkTime += Time.deltaTime;
            // Damage is recomputed at every tick, so a change to the sender's Atk or the target's
            // DamageCut during the burn applies from the next tick.
            if (_checkTime >= 1f)
            {
                _checkTime = 0f;
                int targetDamage = CalculateDamage(_sender, _data.param1);
                _controller.ReduceHp(_sender, "BuffFire", targetDamage);
            }

            if (_elapsedTime > _data.Life)
            {
                return true;
            }
            return false;
        }

        public override void Exit()
        {
            _effect.StopEmit();
        }
    }
}
