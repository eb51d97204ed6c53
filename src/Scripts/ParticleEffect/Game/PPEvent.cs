/*
 * Base for timed effect events, holding the event data and the owning PhantomParticle; every hook
 * is an empty no-op for subclasses to override.
 */
using UnityEngine;

namespace PP
{
    public class PPEvent
    {
        protected EventData _eventData;
        protected PhantomParticle _pp;

        public PPEvent(EventData data, PhantomParticle pp)
        {
            _eventData = data;
            _pp = pp;
        }

        public virtual void OnInitialize()
        {
        }

        public virtual void OnReset()
        {
        }

        public virtual void OnStop()
        {
        }

        public virtual void OnBegin()
        {
        }

        public virtual void OnUpdate(float deltaTime)
        {
        }

        public void OnEnd()
        {
        }
    }
}
