/*
 * Skill state with no behaviour beyond SkillBase, except that it sets _useAgi.
 */
using UnityEngine;

namespace Game
{
    public class Skill81 : SkillBase
    {
        public Skill81(UnitController controller, StateProcess owner) :
            base(owner, controller, "Skill81")
        {
            _useAgi = true;
        }
    }
}
