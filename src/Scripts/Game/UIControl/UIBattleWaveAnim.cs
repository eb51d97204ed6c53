/*
 * Shows a battle wave banner by enabling its object, setting the counter text and playing its
 * animation.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Game
{
    public class UIBattleWaveAnim : MonoBehaviour
    {
        public Animator Anim;
        public TextMeshProUGUI Text;
        
        public void Activate(int wave, int max)
        {
            gameObject.SetActive(true);
            // For wave 3 of 10 this reads "Wave 3/10".
            Text.text = "Wave " + wave.ToString() + "/" + max.ToString();
            Anim.Play("BattleWave");
        }
    }
}
