/*
 * Moves the object around its local origin on a loop through four points: (x_radius, 0), (0,
 * y_radius), (-x_radius, 0) and (0, -y_radius). It takes the next point whenever it comes within
 * 0.03 of the current one. Nothing moves until Init supplies an owner, and the DIR passed to Init
 * picks the first point. Start caches the BreakableEntity that ReShow and Break forward to.
 */
using UnityEngine;

namespace Solvenex
{
    public class BoneArmlet : MonoBehaviour
    {
        public float speed = 1f;         // 移动速度

        public float x_radius = 0.6f;   //x方向半径
        public float y_radius = 0.2f;   //y方向半径

        private Vector3 to_pos = Vector3.zero;
        private Vector3 cur_pos = Vector3.zero;
        /// <summary>
        /// Holds the leg of the loop in progress; getNextPoint both reads it and advances it.
        /// </summary>
        private DIR dir = DIR.DOWN;

        private Hero owner;
        private BreakableEntity breakableEntity;

        public int parentID;

        void Start()
        {
            breakableEntity = GetComponent<BreakableEntity>();
        }

        public void Init(Hero owner, DIR dir)
        {
            this.owner = owner;
            this.dir = dir;
        }

        void Update()
        {
            if(null == owner)
            {
                return;
            }
            moveFire();
        }

        public void ReShow()
        {
            breakableEntity.ReShow();
        }

        public void Break()
        {
            breakableEntity.Break(0, 0);
        }

        void moveFire()
        {
            var tempV3 = transform.localPosition;

			if(MyMath.Distance(to_pos, cur_pos) < 0.03f)
            {
                to_pos = getNextPoint();
            }
            
            Vector3 dis = to_pos - cur_pos;
            // One axis of the heading is cut to a quarter, so the path bends instead of running
            // straight. For example, from (0.6, 0) toward (0, 0.2) with dir UP, (-0.6, 0.2)
            // becomes (-0.15, 0.2), which moves mostly upward at first.
            if (dir == DIR.RIGHT || dir == DIR.LEFT)
			{
				dis.y = dis.y / 4;
			}
            else
			{
				dis.x = dis.x / 4;
			}
            dis = dis.normalized * speed * Time.deltaTime;
            cur_pos += dis;
            
            tempV3.x = cur_pos.x;
            tempV3.y = cur_pos.y;
            transform.localPosition = tempV3;
        }

        Vector3 getNextPoint()
        {
            Vector3 temp = Vector3.zero;
            switch (dir)
            {
                case DIR.DOWN:
                    temp.x = x_radius;
                    dir = DIR.RIGHT;
                    break;
                case DIR.RIGHT:
                    temp.y = y_radius;
                    dir = DIR.UP;
                    break;
                case DIR.UP:
                    temp.x = -x_radius;
                    dir = DIR.LEFT;
                    break;
                case DIR.LEFT:
                    temp.y = -y_radius;
                    dir = DIR.DOWN;
                    break;
            }
            return temp;
        }
    }
}
