/*
 * Moves an effect in local space along the line between start_pos and end_pos. It either swings
 * back and forth or jumps to random points on that line at a fixed interval. normalized is the
 * position along the line in the first mode and a timer in the second.
 */
using UnityEngine;

namespace Solvenex
{
    /// <summary>
    /// 武器附魔粒子特效移动控制器
    /// 
    /// 在起始点和终点之间来回移动
    /// </summary>
    public class WeaponImbue_Move_A : MonoBehaviour
    {

        /// <summary>
        /// 开始点
        /// </summary>
        public Vector3 start_pos;


        /// <summary>
        /// 终点
        /// </summary>
        public Vector3 end_pos;


        public enum LoopMode
        {
            /// <summary>
            /// 来回
            /// </summary>
            BackToStart = 0,

            /// <summary>
            /// 从起始点到终点任何位置随机
            /// </summary>
            RandomFromStartToEnd=1,
        }


        /// <summary>
        /// 移动方式
        /// </summary>
        public LoopMode loop_mode;


        /// <summary>
        /// 移动速度
        /// </summary>
        public float speed;


        /// <summary>
        /// 当前位置
        /// </summary>
        float normalized;


        /// <summary>
        /// True means moving toward end_pos. It starts false, so the first frame steps just below 0
        /// and then turns around.
        /// </summary>
        bool flag;


        // Use this for initialization
        void Start()
        {

        }


        // Update is called once per frame
        void Update()
        {

            if (loop_mode == LoopMode.BackToStart)
            {
                // The speed factor is 0.3 at either end and 1.0 in the middle: at normalized 0.5,
                // sin(0.5π) = 1 gives 0.7 + 0.3.
                if (flag)
                    normalized += Time.deltaTime * speed * (Mathf.Sin(normalized * Mathf.PI) * 0.7f + 0.3f);
                else
                    normalized -= Time.deltaTime * speed * (Mathf.Sin(normalized * Mathf.PI) * 0.7f + 0.3f);


                if (normalized >= 1.0f)
                { flag = false; }

                if (normalized <= 0)
                { flag = true; }

                // 设置位置
                var new_pos = start_pos + (end_pos - start_pos) * normalized;
                this.transform.localPosition = new_pos;
            }
            else if (loop_mode == LoopMode.RandomFromStartToEnd)
            {
                normalized += Time.deltaTime;

                // Here speed is the interval in seconds: with speed 0.2, the effect jumps to a new
                // random point about every 0.2 seconds.
                if (normalized > speed)
                {
                    normalized = 0;

                    // 每次设置一个随机ab
                    var new_pos = start_pos + (end_pos - start_pos) * UnityEngine.Random.Range(0, 1.0f);
                    this.transform.localPosition = new_pos;
                }
            }
        }


    }
}
