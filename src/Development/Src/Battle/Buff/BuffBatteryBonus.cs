/*
 * Buff that adds a flat 0.12 AgiSpeed, plays a looping shine on the unit and ends after Life
 * seconds.
 */
using UnityEngine;

namespace Game
{
    public class BuffBatteryBonus : BuffBase
    {
        protected float _elapsedTime;

        public BuffBatteryBonus(UnitController uc, BuffData data, UnitController sender)
            : base(uc, data, sender)
        {
        }

        public override void ApplyAttribute(UnitAttribute attr)
        {
            attr.AgiSpeed += 0.12f;
        }

        public override void Initialize()
        {
            _elapsedTime = 0f;
            _controller.Visual.DoShineLoop(1f, 5f, 0.2f);
        }

        /// <summary>
        /// Reapplying restarts both the lifetime and the shine loop, so the duration counts from
        /// the latest application.
        /// </summary>
        public override void Reset()
        {
            _elapsedTime = 0f;
            _controller.Visual.DoShineLoop(1f, 5f, 0.2f);
        }

        public override bool Update()
        {
            _elapsedTime += Time.deltaTime;

            // The check is strictly greater than, so a Life of 5 ends on the first frame after 5
            // seconds.
            if (_elapsedTime > _data.Life)
            {
                return true;
            }

            return false;
        }
    }
}
