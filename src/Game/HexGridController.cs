/*
 * Spawns numberOfSeeds copies of a hexagon prefab as children and switches them on and off
 * together. The MoveInHexagon list is built lazily exactly once, by whichever of OnPreInit,
 * Activate or the MH property runs first. Activate shows this object before activating each child
 * component; Deactivate hides it first.
 */
using UnityEngine;
using System.Collections.Generic;
using GridDraw;

namespace Game
{
	public class HexGridController : SkillObj 
	{
		public int numberOfSeeds;
		public GameObject hexagonPrefab;
		public Vector3 startingPoint;
		List<MoveInHexagon> _mhList = null;	

		public HexGridController()
		{
		}
        #region implemented abstract members of SkillObj
        public override void OnPreInit()
        {
            Init();
        }
		public override void OnPreview (){}
        #endregion

        public void Init()
        {
            // A non-null list means the instances already exist, so repeated Init calls never
            // spawn duplicates.
            if (_mhList != null) 
			{
				return;
			}
			_mhList = new List<MoveInHexagon>();
			// A seed count of zero or less spawns nothing and leaves an empty list.
			for (int i=1;i<= numberOfSeeds;i++)
			{
				GameObject obj = Instantiate (hexagonPrefab,startingPoint,Quaternion.Euler (0, 0, 0));
				obj.transform.parent = this.transform;
				_mhList.Add (obj.GetComponent<MoveInHexagon>());
			}
		}

		List<MoveInHexagon> MH {
			get {
				if ( _mhList == null)
				{
					Init ();
				}
				return _mhList;
			}
		}

		public void Activate ()
		{
			Init();
			this.gameObject.SetActive (true);
			foreach (var mh in MH)
			{
				mh.Activate ();
			}
		}

		public void Deactivate ()
		{
			this.gameObject.SetActive( false);
			foreach (var mh in MH)
			{
				mh.Deactivate ();
			}
		}
	}
}
