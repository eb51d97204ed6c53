/*
 * Base skill-effect component whose preinit, preview and stop hooks do nothing unless overridden.
 */
using UnityEngine;

namespace Game
{
    public class SkillObj : MonoBehaviour
    {
        public virtual void OnPreInit()
        {
        }

        public virtual void OnPreview()
        {
        }

        public virtual void Stop()
        {
        }

    }
}
