/*
 * Buff that links the affected unit to the unit that applied it, stretching and aiming a rope
 * effect between their centre slots every frame while adding param2 to animation speed. Initialize
 * turns one CalculateDamage result into an equal per-second amount. Update applies that amount
 * with AddHP once per second, credited to the sender. The buff ends when Life passes or the sender
 * dies, and Exit fades the line and stops the energy effect.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Game
{
    public class BuffConnectAngel : BuffBase
    {
        protected PP.PhantomParticle _lineEffect;
        protected PP.PhantomParticle _pot1;
        protected float _checkTime;
        protected float _elapsedTime;
        protected int _perDamage;

        public BuffConnectAngel(UnitController uc, BuffData data, UnitController sender)
            : base(uc, data, sender)
        {
        } 

        public override void ApplyAttribute(UnitAttribute attr)
        {
            attr.AnimSpeedMultiplier += Data.param2;
        }

        public override void Initialize()
        {
            int targetDamage = CalculateDamage(_sender, Data.param1);

            // 1초에 한번에 대미지.
            _checkTime = 0f;
            _elapsedTime = 0f;
            // Spreads the total over the lifetime and truncates it: a total of 310 over a Life of
            // 4 gives 77 per tick.
            _perDamage = (int)(targetDamage / Data.Life);

            _lineEffect = GameTool.ReleaseEffectAt("eft_connect_angel|Skill68", _controller.Visual.CenterSlot.position);
            _pot1 = GameTool.ReleaseEffectAt("eft_connect_angel_energy|Skill68", _controller.Visual.CenterSlot.position);
        }

        public override void Reset()
        {
            // Only the timers restart; _perDamage keeps the value computed at first application.
            _checkTime = 0f;
            _elapsedTime = 0f;
        }

        public override void Exit()
        {
            _lineEffect.StopSmoothly(1f);
            _pot1.StopEmit();
        }

        /// <summary>
        /// Sets ScaleY on every active node of each Rope layer to the distance between the two
        /// centre slots, so the rope spans the gap.
        /// </summary>
        private void SetLineLength()
        {
            List<PP.PPLayer> layers = _lineEffect.Layers;
            float distance = (_sender.Visual.CenterSlot.position - _controller.Visual.CenterSlot.position).magnitude;

            for (int i = 0; i < layers.Count; ++i)
            {
                if (layers[i].RendererData.Type == PP.PPRendererData.EType.Rope)
                {
                    PP.PPEmitter emit = layers[i].Emitter;
                    for (int j = 0; j < emit.ActiveNodes.Count; ++j)
                    {
                        PP.PPNode node = emit.ActiveNodes[j];
                        node.ScaleY = distance;
                    }
                }
            }
        }

        public override bool Update()
        {
            _checkTime += Time.deltaTime;
            _elapsedTime += Time.deltaTime;

            // Checked before any positioning or tick, so if the sender is dead the buff ends this
            // frame without a final heal.
            if (_sender.IsDead == true)
            {
                return true;
            }

            _pot1.transform.position = _controller.Visual.CenterSlot.position;

            // line setting
            _lineEffect.transform.position = _controller.Visual.CenterSlot.position;
            SetLineLength();
            // The line sits at the affected unit and is then turned toward the sender, so the rope
            // runs from one unit to the other.
            _lineEffect.transform.LookAt(_sender.Visual.CenterSlot.position);

            if (_checkTime >= 1f)
            {
                _checkTime = 0f;
                _controller.AddHP(_sender, "BuffConnectAngel", _perDamage);
            }

            if (_elapsedTime > _data.Life)
            {
                return true;
            }

            return false;
        }
    }
}
