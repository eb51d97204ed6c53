/*
 * Static helpers for battle code. They play ads and pass the result to one stored callback, fetch
 * pooled particle effects and roll probabilities. They also query the two party lists held by
 * GameManager.BattleMgr for living units inside circles, rings, rectangles and arcs. Most queries
 * pick a party by comparing a GameObject tag with "party1", so any other tag selects Party2, and
 * several widen their range by the target's RVO radius minus one. Further helpers work out
 * stand-off and spawn positions around units, raycast the touch point onto the ground layer, and
 * open a feedback mail.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Advertisements;


namespace Game
{
    public static class GameTool
    {
        /// <summary>
        /// Callback for the ad being shown. Both Show methods overwrite it, so a later request
        /// replaces an earlier caller's callback. HandleShowResult invokes it only when the ad
        /// finishes.
        /// </summary>
        public static System.Action _adcb;

        public static void ShowRewardAds(System.Action adcb)
        {
            // Returns without storing the new callback while an ad is playing, so the running ad
            // keeps its own callback.
            if (Advertisement.isShowing)
                return;
            _adcb = adcb;
            // If the rewardedVideo placement is not ready, nothing is shown and the stored
            // callback is not called from here.
            if (Advertisement.IsReady("rewardedVideo"))
            {
                var options = new ShowOptions
                {
                    resultCallback = HandleShowResult
                };
                Advertisement.Show("rewardedVideo", options);
            }
        }

        /// <summary>
        /// Same flow as ShowRewardAds but on the "video" placement. The callback is optional, and
        /// with a null callback a finished ad does nothing.
        /// </summary>
        public static void ShowSkipableAds(System.Action adcb = null)
        {
            if (Advertisement.isShowing)
                return;
            _adcb = adcb;
            if (Advertisement.IsReady("video"))
            {
                var options = new ShowOptions
                {
                    resultCallback = HandleShowResult
                };
                Advertisement.Show("video", options);
            }
        }

        /// <summary>
        /// Receives the ad outcome. Only Finished runs the callback, while Skipped and Failed log
        /// an error and drop the stored callback.
        /// </summary>
        static void HandleShowResult(ShowResult result)
        {
            switch (result)
            {
                case ShowResult.Finished:
                    if (_adcb != null)
                        _adcb();
                    break;
                case ShowResult.Skipped:
                    Debug.LogError("The ad was skipped before reaching the end.");
                    _adcb = null;
                    break;
                case ShowResult.Failed:
                    Debug.LogError("The ad failed to be shown.");
                    _adcb = null;
                    break;
            }
        }

        /// <summary>
        /// When loadAll is set, returns an empty map after logging an error. Otherwise the cached
        /// ResourceLinks build the map for the given source and battle mode.
        /// </summary>
        public static Dictionary<string, int> GetResourceMap(bool loadAll, ResourceLinks.ESource source, EBattleMode mode = EBattleMode.None)
        {
            Dictionary<string, int> map = new Dictionary<string, int>();
            if (loadAll)
            {
                Debug.LogError("are you entering battle directly in build mode?");
            }
            else
            {
                ResourceLinks links = ResourceCache.Links;
                map = links.GetResourceMap(GameManager.Instance, source, mode);
            }

            return map;
        }

        public static PP.PhantomParticle ReleaseEffectAt(string effectName, Vector3 pos)
        {
            return ReleaseEffectAt(effectName, pos, Quaternion.identity);
        }

        /// <summary>
        /// Takes a pooled object by name, moves it to pos, calls Reset on its PhantomParticle
        /// component and only then applies the rotation. The pooled object must carry that
        /// component.
        /// </summary>
        public static PP.PhantomParticle ReleaseEffectAt(string effectName, Vector3 pos, Quaternion rot)
        {
            PP.PhantomParticle effect = ResourceCache.Pool.GetObject(effectName, true).GetComponent<PP.PhantomParticle>();
            effect.transform.position = pos;
            effect.Reset();
            effect.transform.rotation = rot;
            return effect;
        }

        static System.Random _gen = new System.Random();

        /// <summary>
        /// NextDouble is uniform in [0, 1), so p = 0.25 succeeds on roughly a quarter of calls, p
        /// &lt;= 0 never succeeds and p &gt;= 1 always does.
        /// </summary>
        public static bool CheckProbability(float p)
        {
            var prob = _gen.NextDouble();
            if (prob < p)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Circle query centred on the unit's own VisualPos, using the padded test of the
        /// three-argument overload.
        /// </summary>
        public static List<UnitController> GetEnemiesInRadius(UnitController unit, float radius)
        {
            return GetEnemiesInRadius(unit, unit.VisualPos, radius);
        }

        /// <summary>
        /// Skips dead units and the centre unit itself. Distance runs from the centre's transform
        /// position to each teammate's VisualPos, with no RVO padding.
        /// </summary>
        public static List<UnitController> GetTeammatesInRadius(UnitController center, float radius)
        {
            List<UnitController> ret = new List<UnitController>();

            // if i'm in party1, team mates in party 1
            List<UnitController> targetArr = center.gameObject.tag == "party1" ? GameManager.BattleMgr.Party1 : GameManager.BattleMgr.Party2;
            for (int i = 0; i < targetArr.Count; ++i)
            {
                UnitController targetUnit = targetArr[i];
                if (targetUnit.IsDead || (targetUnit == center))
                    continue;
                Vector3 targetPos = targetUnit.VisualPos;
                if ((targetPos - center.transform.position).sqrMagnitude <= radius * radius)
                {
                    ret.Add(targetUnit);
                }
            }
            return ret;
        }

        /// <summary>
        /// Picks Party1 for "party1" and Party2 for any other string, then keeps living members
        /// whose VisualPos lies within radius of an arbitrary point.
        /// </summary>
        public static List<UnitController> GetPartiesInRadius(string party, Vector3 center, float radius)
        {
            List<UnitController> ret = new List<UnitController>();

            List<UnitController> targetArr = party == "party1" ? GameManager.BattleMgr.Party1 : GameManager.BattleMgr.Party2;
            for (int i = 0; i < targetArr.Count; ++i)
            {
                UnitController targetUnit = targetArr[i];
                if (targetUnit.IsDead)
                    continue;

                Vector3 targetPos = targetUnit.VisualPos;
                if ((targetPos - center).sqrMagnitude <= radius * radius)
                {
                    ret.Add(targetUnit);
                }
            }

            return ret;
        }

        /// <summary>
        /// The unit only decides the side: enemies come from the party opposite its tag, while
        /// centre supplies the position.
        /// </summary>
        public static List<UnitController> GetEnemiesInRadius(UnitController unit, Vector3 center, float radius)
        {
            List<UnitController> ret = new List<UnitController>();

            List<UnitController> targetArr = unit.gameObject.tag == "party1" ? GameManager.BattleMgr.Party2 : GameManager.BattleMgr.Party1;
            for (int i = 0; i < targetArr.Count; ++i)
            {
                UnitController targetUnit = targetArr[i];
                if (targetUnit.IsDead)
                    continue;

                Vector3 targetPos = targetUnit.VisualPos;
                Vector3 offset = targetPos - center;

                // Pads the range by the target's RVO radius minus one so large units are hit at
                // their edge. For example, radius 5 and RVO radius 2 give 6, compared as 36
                // against the squared offset.
                float realRadius = radius + targetUnit.RVO.radius - 1f;

                if (offset.sqrMagnitude <= realRadius * realRadius)
                {
                    ret.Add(targetUnit);
                }
            }
            return ret;
        }

        /// <summary>
        /// No RVO padding here, and both bounds are inclusive. With rmin 3 and rmax 8, enemies
        /// whose distance from centre is from 3 to 8 are kept.
        /// </summary>
        public static List<UnitController> GetEnemiesInRing(UnitController unit, Vector3 center, float rmin, float rmax)
        {
            List<UnitController> ret = new List<UnitController>();

            List<UnitController> targetArr = unit.gameObject.tag == "party1" ? GameManager.BattleMgr.Party2 : GameManager.BattleMgr.Party1;
            for (int i = 0; i < targetArr.Count; ++i)
            {
                UnitController targetUnit = targetArr[i];
                if (targetUnit.IsDead)
                    continue;

                Vector3 targetPos = targetUnit.VisualPos;
                Vector3 offset = targetPos - center;

                if (offset.sqrMagnitude >= rmin * rmin && offset.sqrMagnitude <= rmax * rmax)
                {
                    ret.Add(targetUnit);
                }
            }
            return ret;
        }

        /// <summary>
        /// The rectangle starts at the unit and extends along its forward axis, length deep and
        /// width wide, centred on its local X.
        /// </summary>
        public static List<UnitController> GetEnemiesInRect(UnitController unit, float width, float length)
        {
            List<UnitController> ret = new List<UnitController>();

            List<UnitController> targetArr = unit.gameObject.tag == "party1" ? GameManager.BattleMgr.Party2 : GameManager.BattleMgr.Party1;

            // check every enemy
            foreach (UnitController target in targetArr)
            {
                if (target.IsDead)
                    continue;
                // Converting to the unit's local space turns the box into an axis-aligned test: z
                // is the distance ahead and x the sideways offset, both affected by the
                // transform's scale.
                var localV = unit.transform.InverseTransformPoint(target.VPos);

                // Both bounds are padded by the target's RVO radius minus one. Width 4, length 10
                // and RVO radius 2 accept 0 < z <= 11 and |x| < 3, and targets level with or
                // behind the unit are rejected.
                if (localV.z > 0 && localV.z <= length + target.RVO.radius - 1f
                    && Mathf.Abs(localV.x) < width * 0.5f + target.RVO.radius - 1f)
                {
                    ret.Add(target);
                }
            }
            return ret;
        }

        /// <summary>
        /// Same box test as GetEnemiesInRect, but from any transform and against the party named by
        /// tag rather than the opposite one.
        /// </summary>
        public static List<UnitController> GetUnitsInRect(Transform trans, string tag, float width, float length)
        {
            List<UnitController> ret = new List<UnitController>();

            List<UnitController> targetArr = tag == "party1" ? GameManager.BattleMgr.Party1 : GameManager.BattleMgr.Party2;

            foreach (UnitController target in targetArr)
            {
                if (target.IsDead)
                    continue;
                var localV = trans.InverseTransformPoint(target.VPos);

                if (localV.z > 0 && localV.z <= length + target.RVO.radius - 1f
                    && Mathf.Abs(localV.x) < width * 0.5f + target.RVO.radius - 1f)
                {
                    ret.Add(target);
                }
            }
            return ret;
        }

        /// <summary>
        /// Perpendicular distance from point to the infinite line through the ray. The
        /// cross-product magnitude gives it directly because Ray keeps its direction normalized.
        /// </summary>
        public static float DistanceToLine(Ray ray, Vector3 point)
        {
            return Vector3.Cross(ray.direction, point - ray.origin).magnitude;
        }

        /// <summary>
        /// poff scales the squared range, so poff 0.81 shrinks the reach to 0.9 of the padded
        /// radius. AtkRadius 5 and enemy RVO radius 2 give 6, so the enemy is in range when the
        /// squared offset is below 36 * poff.
        /// </summary>
        public static bool CheckEnemyInAttackRadius(UnitController unit, UnitController enemy, float poff = 1.0f)
        {
            Vector3 offset = unit.transform.position - enemy.VPos;
            float realRadius = unit.Visual.AtkRadius + enemy.RVO.radius - 1f;
            if (offset.sqrMagnitude < realRadius * realRadius * poff)
                return true;
            else
                return false;
        }

        /// <summary>
        /// The comparison is strict, so a unit exactly r away is not in range.
        /// </summary>
        public static bool CheckEnemyInRadius(UnitController unit, UnitController enemy, float r)
        {
            Vector3 offset = unit.VPos - enemy.VPos;
            if (offset.sqrMagnitude < r * r)
                return true;
            else
                return false;
        }

        /// <summary>
        /// angle is the full cone width, so 90 keeps enemies within 45 degrees either side of the
        /// unit's Visual forward and inside radius plus RVO padding.
        /// </summary>
        public static List<UnitController> GetEnemiesInArcArea(UnitController unit, float angle, float radius)
        {
            List<UnitController> ret = new List<UnitController>();

            List<UnitController> targetArr = unit.gameObject.tag == GameDef.Party1Tag ? GameManager.BattleMgr.Party2 : GameManager.BattleMgr.Party1;
            foreach (UnitController targetUnit in targetArr)
            {
                if (targetUnit.IsDead)
                    continue;
                Vector3 targetPos = targetUnit.VisualPos;
                Vector3 offset = targetPos - unit.VisualPos;

                var vangle = Vector3.Angle(unit.Visual.transform.forward, offset);
                float realRadius = radius + targetUnit.RVO.radius - 1f;

                if (offset.sqrMagnitude <= realRadius * realRadius && vangle <= angle / 2f)
                {
                    ret.Add(targetUnit);
                }
            }
            return ret;
        }

        public static Vector3 GetCurrentGroundHitPos()
        {
            RaycastHit hit;
            // Casts from the main camera through the last touch position and hits only the ground
            // layer, trigger colliders included.
            Ray ray = Camera.main.ScreenPointToRay(BattleInputManager.TouchedPos);
            int mask = 1 << GameDef.GroundLayer;
            if (Physics.Raycast(ray, out hit, Mathf.Infinity, mask, QueryTriggerInteraction.Collide))
            {
                return hit.point;
            }
            else
            {
                Debug.LogWarning("can't get ground hit pos!");
                // On a miss the origin is returned after the warning.
                return Vector3.zero;
            }
        }

        /// <summary>
        /// Returns the point on the line from target towards start where the two RVO circles just
        /// touch. Target at the origin, start at (10,0,0) and radii 2 and 1 give (3,0,0).
        /// Coincident units give a zero offset and so return target.VPos.
        /// </summary>
        public static Vector3 FindNearPos(UnitController start, UnitController target)
        {
            Vector3 offset = start.VPos - target.VPos;
            float r1 = target.RVO.radius;
            float r2 = start.RVO.radius;
            return target.VPos + offset.normalized * (r1 + r2);
        }

        /// <summary>
        /// Mirror of FindFrontPos on the far side of the target, one unit of gap included: the
        /// FindNearPos example gives (-4,0,0).
        /// </summary>
        public static Vector3 FindBehindPos(UnitController start, UnitController target)
        {
            Vector3 offset = start.VPos - target.VPos;
            float r1 = target.RVO.radius;
            float r2 = start.RVO.radius;

            return target.VPos - offset.normalized * (r1 + r2 + 1f);
        }

        /// <summary>
        /// Like FindNearPos plus one unit of gap, so the example there gives (4,0,0).
        /// </summary>
        public static Vector3 FindFrontPos(UnitController start, UnitController target)
        {
            Vector3 offset = start.VPos - target.VPos;
            float r1 = target.RVO.radius;
            float r2 = start.RVO.radius;
            return target.VPos + offset.normalized * (r1 + r2 + 1f);
        }

        /// <summary>
        /// Compares squared transform distances. An empty list returns null, and on a tie the
        /// earlier entry is kept.
        /// </summary>
        public static UnitController FindNearestUnitNear(Vector3 center, List<UnitController> list)
        {
            float minDist = Mathf.Infinity;
            UnitController minTarget = null;
            for (int i = 0; i < list.Count; ++i)
            {
                float dist = (list[i].transform.position - center).sqrMagnitude;
                if (dist < minDist)
                {
                    minTarget = list[i];
                    minDist = dist;
                }
            }

            return minTarget;
        }

        public static UnitController FindNearestUnitInRange(UnitController center, string tag, float radius)
        {
            List<UnitController> targetArr = tag == GameDef.Party1Tag ? GameManager.BattleMgr.Party1 : GameManager.BattleMgr.Party2;
            float minDist = Mathf.Infinity;
            UnitController minTarget = null;
            for (int i = 0; i < targetArr.Count; ++i)
            {
                // Ignores the centre unit, dead units, units in EMode.None and inactive
                // GameObjects.
                if (targetArr[i] == center || targetArr[i].IsDead || targetArr[i].Mode == UnitController.EMode.None || !targetArr[i].gameObject.activeSelf)
                {
                    continue;
                }
                float dist = (targetArr[i].transform.position - center.transform.position).sqrMagnitude;
                // The range includes radius itself, and if no unit lies inside the method returns
                // null.
                if (dist < minDist && dist <= radius * radius)
                {
                    minTarget = targetArr[i];
                    minDist = dist;
                }
            }

            return minTarget;
        }

        /// <summary>
        /// Each hit direction picks an axis in the XY plane. The effect then faces along back
        /// crossed with that axis, perpendicular to both.
        /// </summary>
        public static Quaternion GetHitEffectDir(Vector3 back, EHitDir dir, UnitController attacker)
        {
            Vector3 rightV = Vector3.up;
            switch (dir)
            {
            case EHitDir.Left:
                rightV = new Vector3(0, 1, 0);
                break;
            case EHitDir.Right:
                rightV = new Vector3(0, -1, 0);
                break;
            case EHitDir.Up:
                rightV = new Vector3(-1, 0, 0);
                break;
            case EHitDir.Down:
                rightV = new Vector3(1, 0, 0);
                break;
            case EHitDir.LeftUp:
                rightV = new Vector3(-1, 1, 0);
                break;
            case EHitDir.RightUp:
                rightV = new Vector3(-1, -1, 0);
                break;
            case EHitDir.LeftDown:
                rightV = new Vector3(1, 1, 0);
                break;
            case EHitDir.RightDown:
                rightV = new Vector3(1, -1, 0);
                break;
            case EHitDir.Forward:
                // Forward and AttackerForward return directly and skip the cross product.
                return Quaternion.LookRotation(-back);
            case EHitDir.AttackerForward:
                return Quaternion.LookRotation(attacker.Visual.transform.forward);

            default:
                rightV = Vector3.up;
                break;
            }

            // When back is parallel to the chosen axis the cross product is zero. Identity is then
            // returned instead of a look rotation built from a zero vector.
            Vector3 ret = Vector3.Cross(back, rightV);
            if (ret == Vector3.zero)
                return Quaternion.identity;

            return Quaternion.LookRotation(Vector3.Cross(back, rightV));
        }

        /// <summary>
        /// Spreads count points evenly on a circle around the centre, starting from world +X
        /// rotated by startAngle about up, so count 4 gives 90-degree steps. Each point is clamped
        /// into the battle bounds relative to the centre, and count 0 yields an empty list.
        /// </summary>
        public static List<Vector3> GetSummonPos(UnitController center, int count, float startAngle = 0f, float radius = 20f)
        {
            List<Vector3> ret = new List<Vector3>();
            var normal = Vector3.right;
            float deltaAngle = 360f / count;
            float angle = startAngle;
            for (int i = 0; i < count; ++i)
            {
                Vector3 pos = center.transform.position + Quaternion.AngleAxis(angle, Vector3.up) * normal.normalized * radius;
                Vector3 clampPos = GameManager.BattleMgr.ClampInBounds(center.transform.position, pos);
                ret.Add(clampPos);
                angle += deltaAngle;
            }
            return ret;
        }

        /// <summary>
        /// Looks for a free spot at RVO radius + 3 + radius from the unit, turning from its forward
        /// by startAngle and then in deltaAngle steps. It returns false with the unit's own
        /// position when every tried spot is blocked.
        /// </summary>
        public static bool FindUnitNearbyPos(UnitController unit, out Vector3 ret, float startAngle = 0f, float deltaAngle = 30f, float radius = 0f)
        {
            Vector3 forward = unit.transform.forward;
            float dist = unit.RVO.radius + 3f + radius;
            List<UnitController> targetArr = GameManager.BattleMgr.AllUnits;

            float angle = startAngle;
            Vector3 destPos = unit.transform.position + Quaternion.AngleAxis(angle, Vector3.up) * forward.normalized * dist;
            // With deltaAngle 30, the angles tried are startAngle plus 0, 30, ... 360: thirteen
            // candidates, the last repeating the first.
            while (angle - startAngle < 370f)
            {
                bool found = true;
                for (int i = 0; i < targetArr.Count; ++i)
                {
                    UnitController target = targetArr[i];
                    float targetR = target.RVO.radius + 1f;
                    // A spot is blocked if it lies within any unit's RVO radius plus one or
                    // outside the battle bounds. With a non-negative radius the unit never blocks
                    // itself, since the spot is at least its RVO radius + 3 away.
                    if ((target.transform.position - destPos).sqrMagnitude <= targetR * targetR || GameManager.BattleMgr.IsOutBound(destPos))
                    {
                        angle += deltaAngle;
                        destPos = unit.transform.position + Quaternion.AngleAxis(angle, Vector3.up) * forward.normalized * dist;
                        found = false;
                        break;
                    }
                }
                if (found)
                {
                    ret = destPos;
                    return true;
                }
            }
            ret = unit.transform.position;
            return false;
        }

        /// <summary>
        /// EscapeURL encodes spaces as '+', which mail clients read literally in mailto links, so
        /// they become %20. A literal plus is already encoded as %2B and is unaffected.
        /// </summary>
        private static string MyEscapeURL(string url)
        {
            return WWW.EscapeURL(url).Replace("+", "%20");
        }

        /// <summary>
        /// Opens the default mail handler with a subject and body taken from the localisation table
        /// and escaped for the URL.
        /// </summary>
        public static void OpenFeedback()
        {
            string email = "support@studio.example";
            string subject = MyEscapeURL(LOCTABLE.GetString("support_title"));
            string body = MyEscapeURL(LOCTABLE.GetString("support_body"));
            Application.OpenURL("mailto:" + email + "?subject=" + subject + "&body=" + body);
        }
    }

}
