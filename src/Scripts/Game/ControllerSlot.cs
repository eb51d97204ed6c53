/*
 * Turns this object into a live unit by adding RVO avoidance and a UnitController built from the
 * slot's Type and Data. Unless a PandaBehaviour is already attached, it also adds one and compiles
 * the shared AI library with the tree chosen by the unit's AI level.
 */
using UnityEngine;
using System;
using Pathfinding.RVO;
using Panda;


namespace Game
{

	public class ControllerSlot : MonoBehaviour
	{
	
		public UnitController.EType Type;
		public UnitData Data = null;
		public TextAsset[] AILevels;
	

		public UnitController Init (UnitData data = null)
		{
			// A null argument keeps the Data already set on the slot.
			if (data != null) {
				Data = data;
			}
			gameObject.AddComponent<RVOController> ();
			UnitController uc = gameObject.AddComponent<UnitController> ();
			uc.ControlType = Type;
			uc.Data = Data;
			uc.Init ();

			if (uc.ControlType == UnitController.EType.AI) {
				uc.SetMode (UnitController.EMode.None);
			} else {
				uc.SetMode (UnitController.EMode.Player);
			}

			PandaBehaviour pb = gameObject.GetComponent<PandaBehaviour> ();
			if (pb != null) {
				return uc;
			}
			
			if (Data.AILevel > AILevels.Length - 1) {// safe protection
				Debug.LogError ("AI INDEX ERROR:" + Data.PrefId);
			}
			pb = gameObject.AddComponent<PandaBehaviour> ();

			// Mathf.Min clamps the index to the last entry, so AILevel 5 with three assets uses
			// AILevels[2].
			pb.Compile((Resources.Load("AI/AI.LIB") as TextAsset).ToString(),AILevels[Mathf.Min(Data.AILevel, AILevels.Length - 1)].ToString());
			return uc;
		}
	
	
	}
}
