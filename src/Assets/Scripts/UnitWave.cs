/*
 * Builds a one-line summary of a wave: each unit adds "|PrefId:Level" plus ":Drop", ":Fix" or ":B"
 * flags for heart drops, fixed data and buffs.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace Game
{
    [System.Serializable]
    public class UnitWave
    {
        public List<UnitData> Units;

        public override string ToString()
        {
            string str = "";
            // A null Units list yields an empty string; a level-5 "P1" with fixed data yields
            // "|P1:5:Fix".
            if(Units != null)
            {
                for (int i = 0; i < Units.Count;++i )
                {
                    str += "|" + Units[i].PrefId + ":" + Units[i].Level;
                    if (Units[i].DropHeart)
                        str += ":Drop";
                    if (Units[i].UseFixData)
                        str += ":Fix";
                    if (Units[i].BuffMgr.BuffList.Count > 0)
                        str += ":B";
                }
            }

            return str;
        }
    }
}
