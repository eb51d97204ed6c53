/*
 * Holds battle settings assigned in the Inspector: an array of animation curves, one impact curve
 * and two colors.
 */
using UnityEngine;

namespace Game
{
    //战斗的基础配置
    public class GameDataPref : MonoBehaviour
    {
        public AnimationCurve[] Curves;
        public AnimationCurve ImpactCurve;
        public Color EnemyClickColor;
        public Color PlayerClickColor;
    }
}
