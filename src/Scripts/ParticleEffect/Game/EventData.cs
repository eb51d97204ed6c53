/*
 * Holds one sound event's settings and passes the effect's lifecycle calls on to the PPSoundEvent
 * that Initialize builds from them.
 */
using System;
using UnityEngine;

namespace PP
{
    // An effect's timed event (a sound played StartTime seconds after the effect starts), driven by its PhantomParticle.
    [Serializable]
    public class EventData
    {
        public float StartTime;
        public AudioClip Clip;
        public float Volume = 1f;
        public float Pitch = 1f;

        private PPEvent _event;

        public void Initialize(PhantomParticle pp)
        {
            _event = new PPSoundEvent(this, pp);
            _event.OnInitialize();
        }

        public void Reset()
        {
            // Before Initialize there is no event, so Reset, Update and Stop do nothing.
            if (_event == null)
                return;
            // Reset restarts the event: it clears its state, then begins it again.
            _event.OnReset();
            _event.OnBegin();
        }

        public void Update(float deltaTime)
        {
            if (_event != null)
                _event.OnUpdate(deltaTime);
        }

        public void Stop()
        {
            if (_event != null)
                _event.OnStop();
        }
    }
}
