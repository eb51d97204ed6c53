/*
 * Stores a skill and shows its icon, loaded from Resources under UI/ by the lowercased name of the
 * skill's DataPref.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Game
{
    public class UISkillThumb: MonoBehaviour
    {
        protected SkillData _skill;
        public RawImage   Image;

        public SkillData Skill
        {
            get { return _skill; }
        }


        public void Activate(SkillData skill)
        {
            _skill = skill;
            // A DataPref named Fireball, for example, loads UI/fireball.
            var obj = Resources.Load("UI/" + _skill.DataPref.name.ToLower());

            if (obj == null)
            {
                Debug.LogError("skill icon doesn't exit:" + _skill.DataPref.name.ToLower());
                // The skill stays stored, and the image keeps its previous texture.
                return;
            }
            Image.texture = obj as Texture;
        }
    }
}
