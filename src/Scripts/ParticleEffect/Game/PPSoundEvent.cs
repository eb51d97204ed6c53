/*
 * Plays an event's clip once its elapsed time passes the event StartTime, through the game's sound
 * manager. OnReset clears the timer and trigger flag so the sound can play again, and OnStop asks
 * the manager to stop this effect's sounds.
 */
using UnityEngine;

namespace PP
{
    public class PPSoundEvent : PPEvent
    {
        private static AudioListener s_Listener;

        protected AudioSource _source;

        protected float _elapsedTime;

        protected bool _triggered;

        public PPSoundEvent(EventData data, PhantomParticle pp) : base(data, pp)
        {
        }

        public override void OnInitialize()
        {
        }

        public override void OnStop()
        {
            Game.SoundManager.StopEffectSound(_pp, 0.2f);
        }

        protected AudioSource PlaySound(AudioClip clip, float volume, float pitch)
        {
            // Returns null without playing when sound is switched off in PPConfig.
            if (PPConfig.PlaySound == false)
                return null;
            return Game.SoundManager.Play(clip, volume, pitch, _pp);
        }

        public override void OnReset()
        {
            _elapsedTime = 0f;
            _triggered = false;
        }

        public override void OnUpdate(float deltaTime)
        {
            _elapsedTime += Time.deltaTime;

            // The comparison is strictly greater-than, so a StartTime of 0 fires on the first
            // update with positive elapsed time; _triggered keeps it from repeating until OnReset.
            if (_elapsedTime > _eventData.StartTime && _triggered == false)
            {
                PlaySound(_eventData.Clip, _eventData.Volume, _eventData.Pitch);
                _triggered = true;
            }
        }
    }
}
