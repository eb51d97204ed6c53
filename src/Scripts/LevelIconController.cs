/*
 * Shows a sliding row of four level icons built from one prefab: Left, Middle, Right, and a hidden
 * Dummy that is waiting to enter. Initialize creates them and hides the controller. Each MoveNext
 * shows the controller and tweens every icon one PerDist slot to the left. When the middle tween
 * finishes, the four references rotate so that the old Left is reused as the next Dummy.
 */
using UnityEngine;
using DG.Tweening;
using DG.Tweening.Core;
using Pathfinding;
using TMPro;

namespace Game
{
	public class LevelIconController : MonoBehaviour {
		public LevelIcon IconPrefab;
		
		public LevelIcon Left;
		public LevelIcon Middle;
		public LevelIcon Right;
		public LevelIcon Dummy;

		public TextMeshProUGUI LevelProgress;
		
		private const float GreyAlpha = 0.7f;
		private const float GreyScale = 0.6f;
		private const float MoveTime = 0.5f;

		private const float PerDist = 100;
		
		/// <summary>
		/// Ignored while the previous middle tween is still playing. This keeps the reference
		/// rotation from happening twice at once.
		/// </summary>
		public void MoveNext()
		{
			if (_midlleTweener != null &&
				_midlleTweener.IsPlaying())
			{
				return;
			}
			gameObject.SetActive(true);
			// Copies taken before the tweens start. The rotation in OnComplete replaces the
			// fields, so these alpha callbacks keep fading the icons they began with.
			LevelIcon right = Right, dummy = Dummy;
			Left.transform.DOLocalMoveX(-2 * PerDist, MoveTime);
			Left.transform.DOScale(Vector3.zero, MoveTime);
			DOTween.To((value) =>
			{
				Left.SetAlpha(value);
			}, GreyAlpha, 0.0f, MoveTime);

			// Middle shrinks to GreyScale and fades from 1 to GreyAlpha. Its completion also
			// drives the rotation.
			_midlleTweener = Middle.transform.DOLocalMoveX(-PerDist, MoveTime);
			Middle.transform.DOScale(GreyScale, MoveTime);
			DOTween.To((value) =>
			{
				Middle.SetAlpha(value);
			}, 1.0f, GreyAlpha, MoveTime).OnComplete(delegate()
			{
				var temp = Left;
				Left = Middle;
				Middle = Right;
				Right = Dummy;
				Dummy = temp;

				Dummy.gameObject.SetActive(false);
			});

			Right.transform.DOLocalMoveX(0.0f, MoveTime);
			Right.transform.DOScale(NormalScale, MoveTime);
			DOTween.To((value) =>
			{
				right.SetAlpha(value);
			}, GreyAlpha, 1.0f, MoveTime);

			// The new Dummy takes the level after the one shown by Right. For example, a Right
			// showing 5 makes Dummy show 6. It starts at x = 2*PerDist, with zero scale and zero
			// alpha.
			Dummy.Activate(int.Parse(Right.Level.text) + 1);
			Dummy.transform.localScale = Vector3.zero;
			Dummy.SetAlpha(0.0f);
			Dummy.transform.localPosition = Vector3.right * 2 * PerDist;

			Dummy.transform.DOLocalMoveX(PerDist, MoveTime);
			Dummy.transform.DOScale(GreyScale, MoveTime);
			DOTween.To((value) =>
			{
				dummy.SetAlpha(value);
			}, 0.0f, GreyAlpha, MoveTime);
		}

		/// <summary>
		/// Creates four icons for levels cur-2, cur-1, cur and cur+1. They sit at x = -PerDist, 0
		/// and +PerDist, plus Dummy at the centre. The side icons are greyed and scaled to
		/// GreyScale.
		/// </summary>
		public void Initialize()
		{
			int startIndexInCurWorld;
			int endIndexInCurWorld;

			int curLevelIdx = GameManager.Instance.PlayerData.CurStage;

			GameManager.Instance.GetLevelPos(curLevelIdx, 
				out startIndexInCurWorld, out endIndexInCurWorld);

			// Progress within the current world. For example, stage 12 in a world spanning 10 to
			// 20 shows 2/10.
			LevelProgress.text = (curLevelIdx - startIndexInCurWorld) + "/" + (endIndexInCurWorld - startIndexInCurWorld);

			GameObject obj = null;
			var offset = Vector3.zero;

			offset = Vector3.zero - Vector3.right * PerDist;

			obj = GameObject.Instantiate(IconPrefab.gameObject, Vector3.zero, Quaternion.identity);
			obj.SetActive(true);
			obj.transform.SetParent(transform);
			obj.transform.localPosition = offset;

			Left = obj.gameObject.GetComponent<LevelIcon>();
			Left.SetAlpha(GreyAlpha);
			Left.transform.localScale = Vector3.one * GreyScale;
			Left.Activate(curLevelIdx - 2);

			obj = GameObject.Instantiate(IconPrefab.gameObject, Vector3.zero, Quaternion.identity);
			obj.SetActive(true);
			obj.transform.SetParent(transform);
			obj.transform.localPosition = Vector3.zero;

			Middle = obj.gameObject.GetComponent<LevelIcon>();
			Middle.SetAlpha(1);
			Middle.transform.localScale = Vector3.one;
			Middle.Activate(curLevelIdx - 1);

			obj = GameObject.Instantiate(IconPrefab.gameObject, Vector3.zero, Quaternion.identity);
			obj.SetActive(true);
			obj.transform.SetParent(transform);
			offset = Vector3.zero + Vector3.right * PerDist;
			obj.transform.localPosition = offset;

			Right = obj.gameObject.GetComponent<LevelIcon>();
			Right.SetAlpha(GreyAlpha);
			Right.transform.localScale = Vector3.one * GreyScale;
			Right.Activate(curLevelIdx);

			obj = GameObject.Instantiate(IconPrefab.gameObject, Vector3.zero, Quaternion.identity);
			obj.SetActive(true);
			obj.transform.SetParent(transform);
			offset = new Vector3(0, Middle.transform.localPosition.y, 0);
			obj.transform.localPosition = offset;

			Dummy = obj.gameObject.GetComponent<LevelIcon>();
			Dummy.SetAlpha(1);
			Dummy.transform.localScale = Vector3.one;
			Dummy.Activate(curLevelIdx + 1);

			// The controller and the prefab template are left inactive. MoveNext makes the
			// controller visible again.
			gameObject.SetActive(false);
			IconPrefab.gameObject.SetActive(false);
		}
		
		/// <summary>
		/// Scale that the incoming Right icon grows to when it becomes the middle icon.
		/// </summary>
		public float NormalScale = 0.9f;
		
		/// <summary>
		/// Position tween of the current middle icon, which MoveNext checks to block overlapping
		/// moves.
		/// </summary>
		private Tweener _midlleTweener;
	}
}
