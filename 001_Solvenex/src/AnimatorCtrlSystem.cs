/*
 * Eases Animator playback speeds over time, one request per animator. ctrlAnimatorSpeed stores
 * each request in a pooled AnimSpeedBean, reusing a released one when it can. Each Update walks
 * the active beans and writes a speed between initSpeed and endSpeed along the chosen curve. A
 * bean is released once its time runs out or its animator is destroyed. The list is created in
 * Start, so requests must come after Start has run.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Solvenex
{
    public class AnimatorCtrlSystem : MonoBehaviour
    {

        // Use this for initialization
        void Start()
        {
            animSpeedBean_list = new List<AnimSpeedBean>();
        }

        // Update is called once per frame
        void Update()
        {
            if (animSpeedBean_list.Count != 0)
            {
                UpdateAnimatorSpeed();
            }
            if (animSpeedBean_list.Count >= 100)
            {
                Debug.LogError("AnimatorCtrlSystem  bean_list has too much bean. May be some bug!");
            }
        }

        /// <summary>
        /// 在音乐节拍中动态改变animator的速率
        /// 就是为了衔接起节拍而已 
        /// 当为血祭的时候， 与音乐一样 Late_Climb
        /// </summary>
        /// <param name="animator"></param>
        /// <param name="duration"></param> //持续时间
        /// <param name="initSpeed"></param> //起始速度
        /// <param name="endSpeed"></param> //结束速度
        public void ctrlAnimatorSpeed(Animator animator, float duration, float initSpeed, float endSpeed,CalculateMethod method = CalculateMethod.One_Minus_Cos_0_0x5pi)
        {
            // A request for an animator that already has an active bean is ignored. Released beans
            // have a null animator, so they do not block it.
            for(int i = 0; i < animSpeedBean_list.Count; i++)
            {
                if(animSpeedBean_list[i].animator == animator)
                {
                    return;
                }
            }
            AnimSpeedBean bean = null;

            //从已经死掉的bean里面 重新利用
            for (int i = 0; i < animSpeedBean_list.Count; i++)
            {
                // The loop does not break, so the last reusable bean in the list is the one taken.
                AnimSpeedBean candidate = animSpeedBean_list[i];
                if (candidate.can_reuse)
                {
                    bean = candidate;
                }
            }


            if (bean == null) //没有可以重新利用的bean  就创建新的
            {
                bean = new AnimSpeedBean();
                animSpeedBean_list.Add(bean);
            }

            bean.can_reuse = false;
            bean.timer = 0;
            bean.animator = animator;
            bean.duration = duration;
            bean.initSpeed = initSpeed;
            bean.endSpeed = endSpeed;
            bean.calculateMethod = method;
        }



        private void UpdateAnimatorSpeed()
        {

            AnimSpeedBean notReuse_bean = null;


            // Only one bean is released per call, the last one marked. Other finished beans get
            // endSpeed again next frame and are marked again until they are released.
            for (int i = 0; i < animSpeedBean_list.Count; i++)
            {
                AnimSpeedBean cur_bean = animSpeedBean_list[i];
                if (cur_bean.can_reuse)
                {
                    continue;
                }

                if (cur_bean.animator == null) //animator为null 角色死亡的话 释放掉bean
                {
                    notReuse_bean = cur_bean;
                    continue;
                }

                cur_bean.timer += Time.deltaTime;

                // This is checked before the division below, so a duration of 0 ends on the first
                // frame with endSpeed.
                if (cur_bean.timer >= cur_bean.duration)
                {
                    notReuse_bean = cur_bean;
                    cur_bean.animator.speed = cur_bean.endSpeed; //设置成百分百
                    continue;
                }

                //播放的比例
                float playScale = cur_bean.timer / cur_bean.duration;

                //值覆盖
                if (cur_bean.calculateMethod == CalculateMethod.One_Minus_Cos_0_0x5pi)
                {
                    // With init 1, end 2 and p 0.5, cos(pi/4) is about 0.707, so speed is 1 + 1 *
                    // 0.293, about 1.29. At p 1 the cosine is 0 and speed reaches 2.
                    float speed0 = (cur_bean.endSpeed - cur_bean.initSpeed) * (1 - Mathf.Cos(playScale * 0.5f * Mathf.PI)) + cur_bean.initSpeed;
                    cur_bean.animator.speed = speed0;
                }
                else if (cur_bean.calculateMethod == CalculateMethod.Late_Climb)
                {
                    float speed0 = 0;
                    
                    // Holds initSpeed for the first half, then runs the same curve over the second
                    // half. p 0.75 maps to (0.25 / 0.5) * 0.5 * pi = pi/4, again about 1.29.
                    if (playScale < 0.5f)
                    {
                        speed0 = cur_bean.initSpeed;
                    }
                    else
                    {
                        speed0 = (cur_bean.endSpeed - cur_bean.initSpeed) * (1 - Mathf.Cos( (playScale - 0.5f) / 0.5f * 0.5f * Mathf.PI)) + cur_bean.initSpeed;
                    }
                    
                    cur_bean.animator.speed = speed0;
                }
                else
                {
                    Debug.LogError("no implementation for CalculateMethod : " + cur_bean.calculateMethod.ToString());
                }
            }

            if (notReuse_bean != null)
            {
                notReuse_bean.can_reuse = true;
                notReuse_bean.animator = null;
            }

        }


        public class AnimSpeedBean
        {
            public bool can_reuse;
            public Animator animator;
            public float duration;
            public float initSpeed;
            public float endSpeed;
            public CalculateMethod calculateMethod;

            public float timer;
        }

        List<AnimSpeedBean> animSpeedBean_list;

    }

}
