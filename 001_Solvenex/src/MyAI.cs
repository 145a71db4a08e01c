/*
 * Static helpers for monster AI working on the x/y plane. The search methods scan the direct
 * children of a layer transform and keep those that pass filters such as being active, carrying a
 * live Creature, not being a hidden Hero (via IsInvisibleHero), being on another team or lying
 * inside a radius. They return one pick (random, nearest, farthest, lowest HP or smallest y gap)
 * or a list. The remaining methods turn transforms into movement: points near a target, velocities
 * toward or away from it, separation from siblings, five-waypoint paths and speed curves driven by
 * a 0..1 parameter. No state is kept between calls, and every random choice comes from Unity's
 * Random.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Solvenex
{
	public class MyAI
	{
		/// <summary>
        /// 获得一个场景对象组件中 与以own为原点 discover_dis为半径范围内的随机物体transform
        /// </summary>
        public static Transform getRandomTransformDiscovered(Transform layer, Transform own, float discover_dis)
        {
            Transform target = null;

            List<Transform> list = new List<Transform>();
            // Only direct children of layer are scanned; deeper descendants are never considered
            // by this or any other search here.
            for (int i = 0; i < layer.childCount; ++i)
            {
                Transform obj = layer.GetChild(i);
                Creature c = obj.GetComponent<Creature>();
                // Own is not excluded here; a child that passes this filter but has no Animator is
                // also dropped by the check below.
                if (obj.gameObject.activeInHierarchy && null != c && c.IsAlive && !IsInvisibleHero(c))
                {
                    Animator ani = c.GetComponent<Animator>();
                    if (ani != null)
                    {
                        //排除未激活的物体
                        if (ani.GetCurrentAnimatorStateInfo(0).shortNameHash == Animator.StringToHash("unactivated"))
                        {
                            continue;
                        }

                        // Strict less-than: a child exactly discover_dis away is left out.
                        if (MyMath.Distance(obj.position, own.position) < discover_dis)
                        {
                            list.Add(obj);
                        }
                    }
                }
            }

            if (list.Count > 0)
            {
                // Unity's integer Random.Range excludes its upper bound, so each index 0..Count-1
                // is equally likely; an empty list leaves target null.
                target = list[Random.Range(0, list.Count)];
            }

            return target;
        }
        public static Transform getRandomTransformDiscovered(Transform layer, Transform own)
        {
            // 2147483647 (int.MaxValue, converted to float) acts as an unlimited radius; the other
            // two-argument overloads pass the same value.
            return getRandomTransformDiscovered(layer, own, 2147483647);
        }
        /// <summary>
        /// 获得一个场景对象组件中 与以own为原点 discover_dis为半径范围内的随机敌方物体transform
        /// </summary>
        public static Transform getRandomTransformDiscoveredWithOtherTeam(Transform layer, Transform own, float discover_dis, Creature.TeamType own_team)
        {
            Transform target = null;

            List<Transform> list = new List<Transform>();
            for (int i = 0; i < layer.childCount; ++i)
            {
                Transform obj = layer.GetChild(i);
                Creature c = obj.GetComponent<Creature>();
                // Same filter as getRandomTransformDiscovered plus a team check, but with no
                // Animator requirement, so creatures without one still qualify.
                if (obj.gameObject.activeInHierarchy && null != c && c.IsAlive && c.MyTeamType != own_team && !IsInvisibleHero(c))
                {
                    if (MyMath.Distance(obj.position, own.position) < discover_dis)
                    {
                        list.Add(obj);
                    }
                }
            }

            if (list.Count > 0)
            {
                target = list[Random.Range(0, list.Count)];
            }

            return target;
        }

        /// <summary>
        /// 获取某个layer物体下，距离最近的物体。
        /// </summary>
        public static Transform getNearestTransform(Transform layer, Transform own, float discover_dis)
        {
            Transform target = null;
            // tmp starts at the radius and shrinks to each closer hit, so only children strictly
            // nearer than discover_dis can win; on equal distances the earlier child is kept.
            float tmp = discover_dis;
            for (int i = 0; i < layer.childCount; ++i)
            {
                Transform t = layer.GetChild(i);
                // Skips the caller itself when it sits under the same layer.
                if (t == own)
                {
                    continue;
                }
                Creature c = t.GetComponent<Creature>();
                if (c == null)
                {
                    continue;
                }
                // Only this overload consults CanFindByMonsterAI; the Vector3 and other-team
                // versions do not.
                if (!c.CanFindByMonsterAI)
                {
                    continue;
                }
                if (!t.gameObject.activeInHierarchy)
                {
                    continue;
                }
                if (null == c)
                {
                    continue;
                }
                if (!c.IsAlive)
                {
                    continue;
                }

                if (IsInvisibleHero(c))
                {
                    continue;
                }

                float d = MyMath.Distance(t.position, own.position);
                if (d < tmp)
                {
                    target = t;
                    tmp = d;
                }
            }
            return target;
        }

        /// <summary>
        /// There is no own to exclude, so a creature standing exactly at own_pos can be returned
        /// with distance 0.
        /// </summary>
        public static Transform getNearestTransform(Transform layer, Vector3 own_pos, float discover_dis)
        {
            Transform target = null;
            float tmp = discover_dis;
            for (int i = 0; i < layer.childCount; ++i)
            {
                Transform t = layer.GetChild(i);
                Creature c = t.GetComponent<Creature>();
                if (!t.gameObject.activeInHierarchy)
                {
                    continue;
                }
                if (null == c)
                {
                    continue;
                }
                if (!c.IsAlive)
                {
                    continue;
                }

                if (IsInvisibleHero(c))
                {
                    continue;
                }

                float d = MyMath.Distance(t.position, own_pos);
                if (d < tmp)
                {
                    target = t;
                    tmp = d;
                }
            }
            return target;
        }

        /// <summary>
        /// 获取某个layer物体下，距离最近的敌人。
        /// </summary>
        public static Transform getNearestTransformWtihOtherTeam(Transform layer, Transform own, float discover_dis, Creature.TeamType own_team)
        {
            Transform target = null;
            float tmp = discover_dis;
            for (int i = 0; i < layer.childCount; ++i)
            {
                Transform t = layer.GetChild(i);
                if (t == own)
                {
                    continue;
                }
                Creature c = t.GetComponent<Creature>();
                if (!t.gameObject.activeInHierarchy)
                {
                    continue;
                }
                if (null == c)
                {
                    continue;
                }
                if (!c.IsAlive)
                {
                    continue;
                }
                // Anything on own_team is skipped, so only other teams remain; CanFindByMonsterAI
                // is not consulted here.
                if (c.MyTeamType == own_team)
                {
                    continue;
                }

                if (IsInvisibleHero(c))
                {
                    continue;
                }

                float d = MyMath.Distance(t.position, own.position);
                if (d < tmp)
                {
                    target = t;
                    tmp = d;
                }
            }
            return target;
        }

		public static Transform getNearestTransform(Transform layer, Transform own)
        {
            return getNearestTransform(layer, own, 2147483647);
        }

        /// <summary>
        /// 获取某个layer物体下，y差距最小的物体。
        /// </summary>
        public static Transform getY_NearestTransform(Transform layer, Transform own, float discover_dis)
        {
            Transform target = null;
            // The radius only filters here; tmpY starts huge, so the first qualifying child always
            // wins its comparison.
            float tmpY = 2147483647;
            for (int i = 0; i < layer.childCount; ++i)
            {
                Transform t = layer.GetChild(i);
                Creature c = t.GetComponent<Creature>();
                if (!t.gameObject.activeInHierarchy)
                {
                    continue;
                }
                if (null == c)
                {
                    continue;
                }
                if (!c.IsAlive)
                {
                    continue;
                }

                if (IsInvisibleHero(c))
                {
                    continue;
                }
                // Greater-than test, so a child exactly discover_dis away is still kept, unlike in
                // the strict searches above.
                if (MyMath.Distance(t.position, own.position) > discover_dis)
                {
                    continue;
                }

                // Only the vertical gap ranks candidates: children with dy 0.5 and 2 give the 0.5
                // one whatever their x distance.
                float d = Mathf.Abs(t.position.y - own.position.y);
                if (d < tmpY)
                {
                    tmpY = d;
                    target = t;
                }
            }
            return target;
        }
        public static Transform getY_NearestTransform(Transform layer, Transform own)
        {
            return getY_NearestTransform(layer, own, 2147483647);
        }

        /// <summary>
        /// 获取某个layer物体下，距离最远的物体。
        /// </summary>
        public static Transform getFarthestTransform(Transform layer, Transform own, float discover_dis)
        {
            Transform target = null;
            // tmp starts at 0 and d > tmp is strict, so a child at distance 0, such as own if it
            // is under layer, is never picked.
            float tmp = 0;
            for (int i = 0; i < layer.childCount; ++i)
            {
                Transform t = layer.GetChild(i);
                Creature c = t.GetComponent<Creature>();
                // A child without a Creature passes this test and IsInvisibleHero(null) returns
                // false, so plain objects can be returned; there is no activeInHierarchy check
                // either.
                if (null != c && !c.IsAlive)
                {
                    continue;
                }

                if (IsInvisibleHero(c))
                {
                    continue;
                }
                float d = MyMath.Distance(t.position, own.position);
                // The radius bound is inclusive here.
                if (d > tmp && d <= discover_dis)
                {
                    target = t;
                    tmp = d;
                }
            }
            return target;
        }
        public static Transform getFarthestTransform(Transform layer, Transform own)
        {
            return getFarthestTransform(layer, own, 2147483647);
        }
        /// <summary>
        /// 获得一个场景对象组件中 与以own为原点 discover_dis为半径范围内的所有物体transform
        /// </summary>
        public static List<Transform> getAllInAreaTransform(Transform layer, Transform own, float discover_dis)
        {
            // Returns an empty list, never null, when nothing qualifies.
            List<Transform> list = new List<Transform>();
            for (int i = 0; i < layer.childCount; ++i)
            {
                Transform obj = layer.GetChild(i);
                Creature c = obj.GetComponent<Creature>();
                if (obj.gameObject.activeInHierarchy && null != c && c.IsAlive && !IsInvisibleHero(c))
                {
                    if (MyMath.Distance(obj.position, own.position) < discover_dis)
                    {
                        list.Add(obj);
                    }
                }
            }
            return list;
        }
        /// <summary>
        /// 获得一个场景对象组件中 与以own为原点 discover_dis为半径范围内的所有敌方物体transform
        /// </summary>
        public static List<Transform> getAllInAreaTransformWithOtherTeam(Transform layer, Transform own, float discover_dis, Creature.TeamType own_team)
        {
            List<Transform> list = new List<Transform>();
            for (int i = 0; i < layer.childCount; ++i)
            {
                Transform obj = layer.GetChild(i);
                Creature c = obj.GetComponent<Creature>();
                if (obj.gameObject.activeInHierarchy && c != null && c.IsAlive && c.MyTeamType != own_team && !IsInvisibleHero(c))
                {
                    if (MyMath.Distance(obj.position, own.position) < discover_dis)
                    {
                        list.Add(obj);
                    }
                }
            }
            return list;
        }

        public static List<Creature> GetAllCreatureByLayer(Transform layer)
        {
            List<Creature> list = new List<Creature>();
            // Enumerating a Transform yields its direct children.
            foreach(Transform obj in layer)
            {
                Creature c=obj.GetComponent<Creature>();
                // No invisibility or distance filter: hidden Heroes are included.
                if (obj.gameObject.activeInHierarchy && null != c && c.IsAlive)
                {
                    list.Add(c);
                }
            }
            return list;
        }

        /// <summary>
        /// 获取某个layer物体下，生命最少的物体。
        /// </summary>
        public static Transform getLeastHpTransform(Transform layer, Transform own, float discover_dis)
        {
            Transform target = null;
            int tmp = 0;
            for (int i = 0; i < layer.childCount; ++i)
            {
                Transform t = layer.GetChild(i);
                Creature c = t.GetComponent<Creature>();
                if (!t.gameObject.activeInHierarchy)
                {
                    continue;
                }
                if (null == c)
                {
                    continue;
                }
                if (!c.IsAlive)
                {
                    continue;
                }

                if (IsInvisibleHero(c))
                {
                    continue;
                }
                if (MyMath.Distance(t.position, own.position) > discover_dis)
                {
                    continue;
                }

                // The first qualifying child seeds target and tmp, so the initial 0 never
                // competes; later children replace it only with a strictly lower CurrentHp, so the
                // earlier one wins ties.
                if (null == target)
                {
                    target = t;
                    tmp = t.GetComponent<Creature>().propertiesInspector.CurrentHp;
                    continue;
                }

                int t_hp = t.GetComponent<Creature>().propertiesInspector.CurrentHp;
                if (t_hp < tmp)
                {
                    target = t;
                    tmp = t_hp;
                }
            }
            return target;
        }
        public static Transform getLeastHpTransform(Transform layer, Transform own)
        {
            return getLeastHpTransform(layer, own, 2147483647);
        }

        /// <summary>
        /// 获取某个layer物体下，y差距最小的物体。
        /// </summary>
        public static Transform getLeastYDiffTransform(Transform layer, Transform own, float discover_dis)
        {
            Transform target = null;
            float tmp = 0;
            for (int i = 0; i < layer.childCount; ++i)
            {
                Transform t = layer.GetChild(i);
                Creature c = t.GetComponent<Creature>();
                // Unlike getY_NearestTransform, neither inactive children nor those without a
                // Creature are skipped.
                if (null != c && !c.IsAlive)
                {
                    continue;
                }

                if (IsInvisibleHero(c))
                {
                    continue;
                }
                if (MyMath.Distance(t.position, own.position) > discover_dis)
                {
                    continue;
                }

                // Seeded by the first candidate in the same way as getLeastHpTransform.
                if (null == target)
                {
                    target = t;
                    tmp = Mathf.Abs(t.position.y - own.position.y);
                    continue;
                }

                float dy = Mathf.Abs(t.position.y - own.position.y);
                if (dy < tmp)
                {
                    target = t;
                    tmp = dy;
                }
            }
            return target;
        }
        public static Transform getLeastYDiffTransform(Transform layer, Transform own)
        {
            return getLeastYDiffTransform(layer, own, 2147483647);
        }
        /// <summary>
        /// 获取y差距 在某一个距离内的最近层物体
        /// </summary>
        public static Transform getNearesTransformLimitY(Transform layer, Transform own, float discover_dis, float limitY)
        {
            Transform target = null;
            float tmp = discover_dis;
            for (int i = 0; i < layer.childCount; ++i)
            {
                Transform t = layer.GetChild(i);
                Creature c = t.GetComponent<Creature>();
                if (null != c && !c.IsAlive)
                {
                    continue;
                }

                if (IsInvisibleHero(c))
                {
                    continue;
                }
                float d = MyMath.Distance(t.position, own.position);
                float dy = Mathf.Abs(t.position.y - own.position.y);
                // Both tests are strict: the candidate must be nearer than the best so far
                // (initially discover_dis) and its vertical gap must be below limitY; inactive
                // children and those without a Creature are not filtered.
                if (d < tmp && dy < limitY)
                {
                    target = t;
                    tmp = d;
                }
            }
            return target;
        }
        /// <summary>
        /// 获取一个y轴差距 在某一个距离内的最近层物体 并且只获取一个面向的敌人
        /// </summary>
        public static Transform getNearesTransformLimitYOneSide(Transform layer, Transform own, float discover_dis, float limitY,int side)
        {
            Transform target = null;
            float tmp = discover_dis;
            for (int i = 0; i < layer.childCount; ++i)
            {
                Transform t = layer.GetChild(i);
                Creature c = t.GetComponent<Creature>();
                if (null != c && !c.IsAlive)
                {
                    continue;
                }

                if (IsInvisibleHero(c))
                {
                    continue;
                }
                float d = MyMath.Distance(t.position, own.position);
                float dy = Mathf.Abs(t.position.y - own.position.y);
                // side picks a half-plane: 1 keeps only children to the right (larger x), -1 only
                // those to the left, and 0 rejects all. For example, own x 2, child x 5 and side
                // -1 give dx -3, so that child is skipped.
                float dx =(t.position.x-own.position.x)*side;
                if (d < tmp && dy < limitY && dx>0)
                {
                    target = t;
                    tmp = d;
                }
            }
            return target;
        }

        public static bool IsInvisibleHero(Creature creature)
        {
            // True only for a Hero whose IsVisible is false; null and non-Hero creatures return
            // false, which lets callers pass a missing Creature.
            if ((creature as Hero) is Hero && ((Hero)(creature as Hero)).IsVisible == false)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 围在目标旁边
        /// </summary>
        public static Vector3 getAroundForTarget(Transform target, Transform own, float distAround, float angle = 0.17f)
        {
            Vector3 ret = Vector3.zero;
            Vector3 t_target_pos = target.localPosition;
            // angle is a fraction of PI: the default 0.17 keeps the offset within about ±0.53 rad
            // (±31°) of horizontal.
            float _angle = Mathf.PI * UnityEngine.Random.Range(-1 * angle, angle);
            // Float Random.Range includes both ends, so the radius lies in [distAround/2,
            // distAround].
            float tmpDistance = UnityEngine.Random.Range(distAround / 2, distAround);
            ret.x = Mathf.Cos(_angle) * tmpDistance;
            ret.y = Mathf.Sin(_angle) * tmpDistance;
            // Integer range 0..1 works as a coin flip that places the point left or right of the
            // target.
            if (UnityEngine.Random.Range(0, 2) == 0)
            {
                ret.x *= -1;
            }
            // Offsets are added to target.localPosition and z stays 0, so the result is a
            // local-space point.
            ret.x += t_target_pos.x;
            ret.y += t_target_pos.y;
            return ret;
        }
        public static Vector3 getAroundForTargetOneSide(Transform target, Transform own, float distAround = 3.0f, float angle = 0.17f)
        {
            Vector3 ret = Vector3.zero;
            Vector3 t_target_pos = target.localPosition;
            float _angle = Mathf.PI * UnityEngine.Random.Range(-1 * angle, angle);
            float tmpDistance = UnityEngine.Random.Range(distAround / 2, distAround);
            // The +1 pushes the point further out horizontally: with distAround 3 the x offset
            // runs from about 2.3 to 4 before the sign flip.
            ret.x = Mathf.Cos(_angle) * tmpDistance+1f;
            ret.y = Mathf.Sin(_angle) * tmpDistance;
            // When the target is right of own the offset turns negative, so the point lands on the
            // target's side that faces own.
            if (target.localPosition.x > own.localPosition.x)
            {
                ret.x *= -1;
            }
            ret.x += t_target_pos.x;
            ret.y += t_target_pos.y;
            return ret;
        }
        public static Vector3 getAroundForTargetOneSideAnotherWay(Transform target, Transform own, float distAround = 3.0f, float angle = 0.17f)
        {
            Vector3 ret = Vector3.zero;
            Vector3 t_target_pos = target.localPosition;
            // The angle starts at 0, so the raw y offset is never negative and only the flip below
            // sets its sign.
            float _angle = Mathf.PI * UnityEngine.Random.Range(0, angle);
            float tmpDistance = UnityEngine.Random.Range(distAround / 2, distAround);
            ret.x = Mathf.Cos(_angle) * tmpDistance+1f;
            ret.y = Mathf.Sin(_angle) * tmpDistance;
            if (target.localPosition.x > own.localPosition.x)
            {
                ret.x *= -1;
            }
            // x goes to the side facing own and y to the side away from own: with own below the
            // target, y stays positive and the point lies above the target.
            if (target.localPosition.y < own.localPosition.y)
            {
                ret.y *= -1;
            }
            ret.x += t_target_pos.x;
            ret.y += t_target_pos.y;
            return ret;
        }
        public static Vector3 getAroundForTargetAnotherSide(Transform target, Transform own, float distAround = 3.0f, float angle = 0.17f)
        {
            Vector3 ret = Vector3.zero;
            Vector3 t_target_pos = target.localPosition;
            float _angle = Mathf.PI * UnityEngine.Random.Range(0, angle);
            float tmpDistance = UnityEngine.Random.Range(distAround / 2, distAround);
            ret.x = Mathf.Cos(_angle) * tmpDistance+1f;
            ret.y = Mathf.Sin(_angle) * tmpDistance;
            // Mirror of the previous method: x lands on the target's far side from own and y on
            // own's side.
            if (target.localPosition.x < own.localPosition.x)
            {
                ret.x *= -1;
            }
            if (target.localPosition.y > own.localPosition.y)
            {
                ret.y *= -1;
            }
            ret.x += t_target_pos.x;
            ret.y += t_target_pos.y;
            return ret;
        }
        /// <summary>
        /// 朝target方向移动 y优先
        /// </summary>
        public static Vector3 moveToTargetYPreferred(Transform target, Transform own, float speed, int camber = 20)
        {
            Vector3 ret = Vector3.zero;
            Vector3 t_target_pos = target.position;
            Vector3 t_own_pos = own.position;
            // Dividing dx by camber shrinks the horizontal term before Atan2 and tilts the heading
            // toward vertical. With dx 10, dy 1 and camber 20 the angle is atan2(1, 0.5) ≈ 63°,
            // giving about 0.45·speed in x and 0.89·speed in y. The length is always speed, and
            // equal positions give (speed, 0).
            double bianhuaRate = System.Math.Atan2((t_target_pos.y - t_own_pos.y), (t_target_pos.x - t_own_pos.x) / camber);
            ret.y = (float)(speed * System.Math.Sin(bianhuaRate));
            ret.x = (float)(speed * System.Math.Cos(bianhuaRate));
            return ret;
        }

        /// <summary>
        /// 朝target方向移动 y优先
        /// </summary>
        public static Vector3 moveToTargetYPreferred(Vector3 target, Vector3 own, float speed, int camber = 20)
        {
            Vector3 ret = Vector3.zero;
            Vector3 t_target_pos = target;
            Vector3 t_own_pos = own;
            // Same calculation as the Transform overload, taking the positions directly.
            double bianhuaRate = System.Math.Atan2((t_target_pos.y - t_own_pos.y), (t_target_pos.x - t_own_pos.x) / camber);
            ret.y = (float)(speed * System.Math.Sin(bianhuaRate));
            ret.x = (float)(speed * System.Math.Cos(bianhuaRate));
            return ret;
        }

        public static Vector3 moveAwayTarget(Transform target, Transform own, float speed)
        {
            Vector3 ret = Vector3.zero;
            Vector3 t_target_pos = target.position;
            Vector3 t_own_pos = own.position;
            // The horizontal term is fixed at 2, so the angle depends only on the y gap: dy 2
            // gives 45° and about 0.71·speed on each axis. The y component keeps dy's sign, so
            // vertically own moves toward the target's height.
            double bianhuaRate = System.Math.Atan2((t_target_pos.y - t_own_pos.y), (2));
            ret.y = (float)(speed * System.Math.Sin(bianhuaRate));
            ret.x = (float)(speed * System.Math.Cos(bianhuaRate));
            // Cos is non-negative here, so this flip alone makes x point away from the target.
            if (target.localPosition.x > own.localPosition.x)
            {
                ret.x *= -1;
            }
            return ret;
        }
        public static Vector3 moveAwayTargetYPreferred(Transform target, Transform own, float speed,float x_offset_dist)
        {
            Vector3 ret = Vector3.zero;
            Vector3 t_target_pos = target.position;
            Vector3 t_own_pos = own.position;
            if (target.localPosition.x > own.localPosition.x)
            {
                t_target_pos.x -= x_offset_dist;
            }
            else
            {
                t_target_pos.x += x_offset_dist;
            }
            double bianhuaRate = System.Math.Atan2((t_target_pos.y - t_own_pos.y), (2));
            // Sin and Cos are swapped relative to moveAwayTarget: with dy 0 the whole speed goes
            // into y and none into x, and x takes dy's sign.
            ret.y = (float)(speed * System.Math.Cos(bianhuaRate));
            ret.x = (float)(speed * System.Math.Sin(bianhuaRate));
            // Forces y away from the target: negative when the target is above own.
            if (target.localPosition.y > own.localPosition.y)
            {
                ret.y *= -1;
            }
            return ret;
        }
        public static Vector3 moveToAround(Transform target, Transform own, float speed, float dist, float other_interval = 1.0f)
        {
            Vector3 ret = Vector3.zero;
            // Separation pass: each sibling under own.parent nearer than other_interval pushes own
            // away, scaled by how far inside that gap it is. With interval 1, a sibling 0.4 away
            // adds a push of length 0.6. Without a parent this pass is skipped.
            Transform group = own.parent;
            if (group != null)
            {
                for (int i = 0; i < group.childCount; ++i)
                {
                    Transform brother = group.GetChild(i);
                    if (brother == own)
                    {
                        continue;
                    }
                    float d = MyMath.Distance(own.position, brother.position);
                    if (d < other_interval)
                    {
                        Vector2 dir = new Vector3(brother.position.x - own.position.x, brother.position.y - own.position.y);
                        dir.Normalize();
                        ret.x += -1 * dir.x * (other_interval - d);
                        ret.y += -1 * dir.y * (other_interval - d);
                    }
                }
            }

            float distance = MyMath.Distance(target.position, own.position);
            // Three bands around dist: farther out, head toward the target with y weighted ×3;
            // within 0.5 inside dist, only line up vertically; closer still, back off in x at
            // triple strength.
            if (distance > dist)
            {
                ret.x += (target.position.x - own.position.x);
                ret.y += (target.position.y - own.position.y) * 3;//y方向比较窄
            }
            else if (distance > dist - 0.5f)
            {
                ret.y += (target.position.y - own.position.y) * 3;
            }
            else
            {//让己方拉开一点距离
                ret.x += 3 * (own.position.x - target.position.x);
            }

            ret.z = 0;

            //枯了看不见动作
            if (Mathf.Abs(target.position.x - own.position.x) < 0.3f)
            {
                // When the x gap is under 0.3, x is forced away from the target (positive if the
                // target is to the left), keeping own horizontally offset from it.
                int t_dir = -1;
                if (target.position.x < own.position.x)
                {
                    t_dir = 1;
                }
                ret.x = Mathf.Abs(ret.x) * t_dir;
            }

            // Vectors shorter than 0.2 become zero, so small leftover forces give no movement; any
            // other vector is normalized, so the result length is exactly speed.
            if (ret.magnitude < 0.2f)
            {
                ret = new Vector2(0, 0);
            }
            else
            {
                ret.Normalize();
            }

            ret *= speed;//得到向量
            return ret;
        }

        public static Vector3[] moveToTargetThreeWay(Transform target, Transform own)
        {
            // Returns five waypoints in own's local space (offsets added to own.localPosition). An
            // integer roll 0..99 picks the shape: triangle 80%, L 10%, three-leg 10%.
            Vector3[] v = new Vector3[5];
            int rate = UnityEngine.Random.Range(0, 100);
            float dif_x = target.localPosition.x - own.localPosition.x;
            float dif_y = target.localPosition.y - own.localPosition.y;
            for (int i = 1; i < 6; ++i)
            {
                Vector3 tmp = new Vector3();
                if (rate < 80)//三角到达
                {
                    float offset1 = 1;
                    if (dif_x > 0)
                    {
                        offset1 = -1;
                    }
                    // Triangle: x advances in fifths toward a point one unit short of the target
                    // on own's side, while y eases in along a quarter sine and reaches dif_y at
                    // the fourth waypoint. For dif_x 5 and dif_y 2, x is 0.8, 1.6, 2.4, 3.2, 4 and
                    // y is about 0.77, 1.41, 1.85, 2, 2.
                    tmp.x = (dif_x + offset1) * i / 5;
                    if (i <= 4)
                    {
                        tmp.y = dif_y * Mathf.Sin(Mathf.PI / 2 * (i / 4f));
                    }
                    else
                    {
                        tmp.y = dif_y;
                    }
                }
                else if (rate < 90)//L直角到达
                {
                    float offset1 = 3;
                    if (dif_x < 0)
                    {
                        offset1 *= -1;
                    }
                    if (i <= 3)
                    {
                        tmp.x = (dif_x + offset1) * i / 3;
                    }
                    else
                    {
                        // L: x overshoots the target by 3 on its far side by the third waypoint,
                        // then comes back about 1 unit per step (3·0.67/2) and ends about 1 past
                        // the target.
                        tmp.x = dif_x + offset1 - offset1 * (i - 3) / (2f) * 0.67f;
                    }

                    // y sits one unit short of dif_y on own's side for the first two waypoints,
                    // then at dif_y.
                    offset1 = 1;
                    if (dif_y > 0)
                    {
                        offset1 *= -1;
                    }
                    if (i <= 2)
                    {
                        tmp.y = dif_y + offset1;
                    }
                    else
                    {
                        tmp.y = dif_y;
                    }
                }
                else//- 三直角到达
                {
                    float offset1 = 3;
                    if (dif_x < 0)
                    {
                        offset1 *= -1;
                    }
                    if (i <= 4)
                    {
                        tmp.x = (dif_x + offset1) * i / 4;
                    }
                    else
                    {
                        // Three-leg: x reaches 3 past the target by the fourth waypoint; the last
                        // waypoint sits 1 past it, in the offset's direction.
                        tmp.x = dif_x + 1 * offset1 / Mathf.Abs(offset1);
                    }
                    offset1 = 1;
                    if (dif_y < 0)
                    {
                        offset1 *= -1;
                    }
                    if (i <= 2)
                    {
                        tmp.y = dif_y + offset1;
                    }
                    else if (i <= 4)//起立
                    {
                        // y overshoots dif_y by 1 on the far side for two waypoints, is halfway
                        // back at the third and equals dif_y from the fourth on.
                        tmp.y = dif_y + offset1 - offset1 * (i - 2) / 2;
                    }
                    else
                    {
                        tmp.y = dif_y;
                    }
                }


                tmp = tmp + own.localPosition;
                v[i - 1] = tmp;
            }
            return v;
        }

        public static Vector3[] moveAroundTargetThreeWay(Transform target, Transform own, float distance)
        {
            Vector3[] v = new Vector3[5];
            int rate = UnityEngine.Random.Range(0, 100);
            float dif_x = target.localPosition.x - own.localPosition.x;
            float dif_y = target.localPosition.y - own.localPosition.y;
            for (int i = 1; i < 6; ++i)
            {
                Vector3 tmp = new Vector3();
                if (rate < 50)//三角 左 右 下绕
                {
                    // Triangle around (50% of rolls): the end point lies distance away from the
                    // target at 0.2 rad from horizontal (about 0.98·distance in x and 0.2·distance
                    // in y), on own's side in x and the far side in y; the waypoints are even
                    // fifths of the way there.
                    float tmp_x = Mathf.Cos(0.2f) * distance;
                    float tmp_y = Mathf.Sin(0.2f) * distance;
                    if (dif_x > 0)
                    {
                        tmp_x = target.localPosition.x - tmp_x - own.localPosition.x; ;
                    }
                    else
                    {
                        tmp_x = target.localPosition.x + tmp_x - own.localPosition.x; ;
                    }
                    tmp.x = tmp_x * i / 5;
                    if (dif_y > 0)
                    {
                        tmp_y = target.localPosition.y + tmp_y - own.localPosition.y;
                    }
                    else
                    {
                        tmp_y = target.localPosition.y - tmp_y - own.localPosition.y;
                    }
                    tmp.y = tmp_y * i / 5;
                }
                else if (rate < 80)//左绕或者右绕，但是要变向
                {
                    float tmp_x = Mathf.Cos(0.2f) * distance;
                    float tmp_y = Mathf.Sin(0.2f) * distance;
                    if (dif_x > 0)
                    {
                        tmp_x = target.localPosition.x - tmp_x - own.localPosition.x; ;
                    }
                    else
                    {
                        tmp_x = target.localPosition.x + tmp_x - own.localPosition.x; ;
                    }
                    tmp.x = tmp_x * i / 5;
                    // Here y ends on own's side of the target instead.
                    if (dif_y > 0)
                    {
                        tmp_y = target.localPosition.y - tmp_y - own.localPosition.y;
                    }
                    else
                    {
                        tmp_y = target.localPosition.y + tmp_y - own.localPosition.y;
                    }
                    tmp.y = tmp_y * i / 5;
                }
                else//直线绕 且要变向
                {
                    float tmp_target = target.localPosition.x - distance * 0.8f - own.localPosition.x;
                    if (dif_x > 0)
                    {
                        // x ends 0.8·distance past the target on its far side.
                        tmp_target = target.localPosition.x + distance * 0.8f - own.localPosition.x;
                    }

                    tmp.x = tmp_target * i / 5;
                    float sub_offset_target = 0;
                    // y holds a fixed offset for three waypoints: 1 unit against dif_y's sign
                    // (upward when dif_y is 0) if the vertical gap is under 1, otherwise 0. It
                    // then reaches dif_y in two halves.
                    if (Mathf.Abs(dif_y) < 1)
                    {
                        sub_offset_target = 1;
                    }
                    if (dif_y > 0)
                    {
                        sub_offset_target *= -1;
                    }
                    if (i <= 3)
                    {
                        tmp.y = sub_offset_target;
                    }
                    else
                    {
                        tmp.y = dif_y * (i - 3) / 2;
                    }

                }
                tmp = tmp + own.localPosition;
                v[i - 1] = tmp;
            }
            return v;
        }
        /// <summary>
        /// 先凹后凸 速度是0.64可以按照距离乘以0.64变向
        /// </summary>
        public static Vector3 dashX_sin_0_0x5pi(int x_dir, float speed, float normalized)
        {
            Vector3 ret = Vector3.zero;
            // As normalized runs from 0 to 1, the factor rises along a quarter sine: about 0.71 at
            // 0.5 and full speed at 1. x_dir sets the sign of x; y and z stay 0.
            ret.x = speed * Mathf.Sin(Mathf.PI / 2 * normalized) * x_dir;
            return ret;
        }
        /// <summary>
        /// 平整一点
        /// </summary>
        public static Vector3 dashX_sin_0_pi(int x_dir, float speed, float normalized)
        {
            Vector3 ret = Vector3.zero;
            // Half sine: zero at both ends of 0..1 and full speed at 0.5.
            ret.x = speed * Mathf.Sin(Mathf.PI * normalized) * x_dir;
            return ret;
        }
        public static Vector3 dashDir_sin_0_pi(Vector3 dir, float speed, float normalized)
        {
            // Only dir's heading matters; x and y alone are scaled by u, and a zero dir gives a
            // zero result.
            Vector3 ret = dir.normalized;
            float u = speed * Mathf.Sin(Mathf.PI * normalized);
            ret.x = ret.x * u;
            ret.y = ret.y * u;
            return ret;
        }
        public static Vector3 dashX_cos_0_0x5pi(int x_dir, float speed, float normalized)
        {
            Vector3 ret = Vector3.zero;
            // Quarter cosine: full speed at 0, about 0.71 at 0.5 and zero at 1.
            ret.x = speed * Mathf.Cos(Mathf.PI / 2 * normalized) * x_dir;
            return ret;
        }
        public static Vector3 dashDir_cos_0_0x5pi(Vector3 dir, float speed, float normalized)
        {
            Vector3 ret = dir.normalized;
            // Directional form of the cosine curve; as in dashDir_sin_0_pi, only x and y are
            // scaled.
            float u = speed * Mathf.Cos(Mathf.PI / 2 * normalized);
            ret.x = ret.x * u;
            ret.y = ret.y * u;
            return ret;
        }
        public static int GetObjectNumNearby(Transform layer, Transform own, float discover_dis)
        {
            int should_stay_away_num = 0;
            foreach (Transform t in layer)
            {
                // Counts every direct child nearer than discover_dis with no Creature, active or
                // alive filter, so own is counted when it sits under layer and discover_dis > 0.
                float d = MyMath.Distance(t.position, own.position);
                if (d < discover_dis)
                {
                    should_stay_away_num += 1;
                }
            }
            return should_stay_away_num;
        }
	}
}
