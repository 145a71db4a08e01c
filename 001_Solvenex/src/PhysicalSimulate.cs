/*
 * Fakes a thrown object falling and bouncing in a top-down 2D view: the root transform, carrying
 * the shadow, slides across the plane while the child body is lifted above it to show height. Init
 * sets a launch force and a starting phase. LateUpdate then alternates falling and rising phases,
 * each lasting sqrt(2h/a) and eased with a sine or cosine, and HitGround flips the phase and
 * applies friction and bounce loss. Wall and move_collider triggers reflect the horizontal motion
 * and force an early flip. Once IsStop holds, Hide fades the sprites and Over marks the object
 * finished, and Clone, Reuse and SetCanReuse let a pool recycle it.
 */
using System.Collections;
using UnityEngine;
using OPS.Obfuscator.Attribute;

namespace Solvenex
{
    public class PhysicalSimulate : MonoBehaviour
    {
        /// <summary>
        /// Rest thresholds for IsStop: x and z bound the absolute horizontal force, while y is
        /// compared against the arc height, not a force.
        /// </summary>
        private Vector3 MinForce = new Vector3(0.05f, 0.3f, 0.05f);
        /// <summary>
        /// Turned into bounciess only in Awake and Clone, so a runtime change waits for one of
        /// those.
        /// </summary>
        public float BASE_BOUNCIESS = 0.7f;
        public float BASE_ROTATERATE = 0.7f;
        public float rotate_radio = 1.0f;
        /// <summary>
        /// Fraction of the fall height kept for each bounce. With defaults it is 0.7 × 1 = 0.7, so
        /// a 2-unit fall rebounds to 1.4.
        /// </summary>
        private float bounciess = 0.5f;
        /// <summary>
        /// Multiplies rotateSpeed on a landing whose phase has zero duration.
        /// </summary>
        private float rotateRate = 0.5f;

        /// <summary>
        /// 摩擦系数 0 - 1 0 完全弹性碰撞 1 完全非弹性碰撞
        /// </summary>
        public float friction = 0.2f;

        /// <summary>
        /// 物体实体重量
        /// </summary>
        public float mass = 1.0f;

        /// <summary>
        /// 空气阻力 0 - 1 0 无空气阻力 1 空气阻力极大
        /// </summary>
        public float air_resistance = 1.0f;

        /// <summary>
        /// 实体重心在实体高度的百分比
        /// 0.3是经多次实验后的出的参数，保证实体刚好落在地上
        /// </summary>
        private float body_width_percent = 0.3f;

        /// <summary>
        /// The body's current offset; its y is the height above the shadow, read back when a phase
        /// flips.
        /// </summary>
        private Vector3 m_bodyPos;
        /// <summary>
        /// Movement per second of the root, with x going to screen x and z to screen y. It is the
        /// launch force times mass_rate and shrinks by friction at each landing.
        /// </summary>
        private Vector3 m_force;

        /// <summary>
        /// Keeps Hide from starting more than once per life; Reuse and SetCanReuse clear it.
        /// </summary>
        private bool m_hide;
        /// <summary>
        /// True while falling and false while rising; HitGround toggles it.
        /// </summary>
        private bool m_isDown;

        private Vector3 tarPos;
        /// <summary>
        /// Vertical span of the current phase.
        /// </summary>
        private float height;

        /// <summary>
        /// Base height a rising phase climbs from.
        /// </summary>
        private float startHeight;
        /// <summary>
        /// Full duration of the current phase. A value of 0 means no phase, and InitGrivateTime
        /// keeps it at 0 until the private Init resets it.
        /// </summary>
        private float grivate_time;
        /// <summary>
        /// Counts down from grivate_time; LateUpdate calls HitGround once it reaches 0.
        /// </summary>
        private float grivate_timer;

        private float rotateSpeed;
        private int rotateDir;
        /// <summary>
        /// Gravity for every phase; acceleration adds or subtracts air_resistance / mass to it.
        /// </summary>
        private const float GRIVATE = 12f;

        public Transform body;
        public Vector3 force;

        /// <summary>
        /// Equals 1 / mass / air_resistance. For example, mass 2 and air_resistance 1 give 0.5,
        /// which halves both the launch force and bounciess.
        /// </summary>
        private float mass_rate;

        private BoxCollider2D bodyCollider;
        private BoxCollider2D shadowCollider;

        private SpriteRenderer bodySpriteRender;
        private SpriteRenderer shadowSpriteRender;

        public bool IsTest;

        /// <summary>
        /// World-space size of the body collider, so scale is included. Its x serves as the body
        /// width for the resting offset and the shadow stretch.
        /// </summary>
        private Vector2 bodySize;
        private Vector3 shadowScale;

        private float acceleration;

        /// <summary>
        /// Latch so one overlap reacts once; OnTriggerExit2D clears it.
        /// </summary>
        private bool m_isHit;
        /// <summary>
        /// Chooses in DestorySelf between destroying the object and handing it back to the pool.
        /// </summary>
        public bool isCanDestroySelf;
        [System.NonSerialized]
        public bool isNeedInit = true;

        [System.NonSerialized]
        public bool isCanReuse;

        [System.NonSerialized]
        public float reuseTimer = 0;

        [System.NonSerialized]
        public bool isOver;

        /// <summary>
        /// Caches colliders and renderers from the noumenon and shadow children, then derives the
        /// tuning values. Clone repeats the derivation because it changes the same inputs.
        /// </summary>
        void Awake()
        {
            bodyCollider = transform.Find("noumenon").GetComponent<BoxCollider2D>();
            shadowCollider = transform.Find("shadow").GetComponent<BoxCollider2D>();

            bodySpriteRender = transform.Find("noumenon").GetComponentInChildren<SpriteRenderer>();
            shadowSpriteRender = transform.Find("shadow").GetComponentInChildren<SpriteRenderer>();

            bodySize = bodyCollider.bounds.size;
            shadowScale = shadowCollider.transform.localScale;
            m_isHit = false;

            mass_rate = 1 / mass / air_resistance;
            bounciess = BASE_BOUNCIESS * mass_rate;
            rotateRate = BASE_ROTATERATE;
        }

        void Start()
        {
            Init();
        }

        /// <summary>
        /// Steps the active phase each frame; after the object stops, it starts the fade once.
        /// </summary>
        private void LateUpdate()
        {
            if(!IsStop())
            {
                grivate_timer -= Time.deltaTime;
                // The phase flip replaces this frame's move, and HitGround then takes one step
                // itself.
                if (grivate_timer <= 0)
                {
                    HitGround();
                }
                else
                {
                    MoveToTarget(Time.deltaTime);
                }
                Rotate(Time.deltaTime);
            }
            else
            {
                if(!m_hide)
                {
                    m_hide = true;
                    StartCoroutine(Hide());
                }
                return;
            }
        }

        /// <summary>
        /// Waits one second, then lowers both sprites' alpha by 0.02 per frame, so a full-opacity
        /// fade lasts about 50 frames before Over. Only the body's alpha ends the loop.
        /// </summary>
        private IEnumerator Hide()
        {
            yield return new WaitForSeconds(1.0f);
            while(true)
            {
                bodySpriteRender.color = new Color(bodySpriteRender.color.r, bodySpriteRender.color.g, bodySpriteRender.color.b, bodySpriteRender.color.a - 0.02f);
                shadowSpriteRender.color = new Color(shadowSpriteRender.color.r, shadowSpriteRender.color.g, shadowSpriteRender.color.b, shadowSpriteRender.color.a- 0.02f);
                if(bodySpriteRender.color.a <= 0)
                {
                    Over();
                    break;
                }
                yield return new WaitForEndOfFrame();
            }
        }

        /// <summary>
        /// Launch entry point. bodyPos is the body's start offset above the shadow, and force gives
        /// horizontal motion in x and z. When rising first, |force.y| is the rise height; upORdown
        /// true starts with a fall from bodyPos.
        /// </summary>
        public void Init(Vector3 bodyPos, Vector3 force, bool upORdown)
        {
            this.force = force;
            m_bodyPos = bodyPos;
            m_isDown = upORdown;
            Init();
        }

        /// <summary>
        /// Also run from Start with whatever force and m_bodyPos hold then. After Reuse sets
        /// isNeedInit again, a pooled instance whose Start has already run waits for the public
        /// Init.
        /// </summary>
        private void Init()
        {
            isNeedInit = false;
            body.localPosition = m_bodyPos;
            m_force = force * mass_rate;
            startHeight = Mathf.Abs(m_bodyPos.y);
            if (m_isDown)
            {
                // A fall ends at the body's resting offset. For example, a body at y 2.3 with
                // width 1 falls 2.3 - 0.3 = 2.0.
                height = startHeight - bodySize.x * body_width_percent;
                // With mass 1 and air_resistance 1, a fall uses 12 - 1 = 11 and a rise 12 + 1 =
                // 13. So a 2-unit fall lasts sqrt(4/11) ≈ 0.60 s, and a 2-unit rise lasts
                // sqrt(4/13) ≈ 0.55 s.
                acceleration = GRIVATE - air_resistance / mass;
            }
            else
            {
                height = Mathf.Abs(force.y);
                acceleration = GRIVATE + air_resistance / mass;
            }
            // Setting -1 clears a 0 left from a previous life, which would otherwise make
            // InitGrivateTime return early.
            grivate_time = -1;
            InitGrivateTime();
            InitRotation();
        }

        private void InitGrivateTime()
        {
            // Once the time is 0 the timer is not refilled, so each later LateUpdate calls
            // HitGround straight away.
            if (grivate_time == 0)
            {
                return;
            }
            grivate_time = Mathf.Sqrt(2 * height / acceleration);
            // Phases of 0.04 s or less, and a negative height (whose square root is NaN), count as
            // no phase.
            if (grivate_time <= 0.04f || float.IsNaN(grivate_time))
            {
                grivate_time = 0;
            }
            grivate_timer = grivate_time;
        }

        public bool IsStop()
        {
            // With defaults, the object counts as stopped once both horizontal components are
            // within 0.05 and the current arc is no higher than 0.3.
            return Mathf.Abs(m_force.x) <= MinForce.x && height <= MinForce.y && Mathf.Abs(m_force.z) <= MinForce.z;
        }

        /// <summary>
        /// 设置撞击地面时的时间，以及”弹起“时水平/垂直速度的继承
        /// </summary>
        private void HitGround()
        {
            // Stays 0 when InitGrivateTime returns early, so the next frame flips again.
            grivate_timer = 0;
            m_isDown = !m_isDown;
            // The body's current height; after a rise, this is the apex the fall starts from.
            startHeight = Mathf.Abs(m_bodyPos.y);
            if (m_isDown)
            {
                height = startHeight - bodySize.x * body_width_percent;
                acceleration = GRIVATE - air_resistance/ mass;
            }
            else
            {
                //弹起
                acceleration = GRIVATE + air_resistance / mass;
                // A rise starts from the body's resting offset above the shadow.
                startHeight = bodySize.x * body_width_percent;
                float speedX = Mathf.Sqrt(m_force.x * m_force.x + m_force.z * m_force.z);

                float fric = 0;
                if (grivate_time != 0)
                {
                    // Here height is still the fall just finished, so steeper falls keep less
                    // speed. For example, height 2, speedX 1 and a 0.6 s phase give atan(3.33) ≈
                    // 1.28 rad and cos ≈ 0.29, below 1 - friction = 0.8, so force and spin keep 29
                    // %.
                    float angle = Mathf.Atan(height / (speedX * grivate_time));
                    // With speedX 0 the angle is pi/2, and its float cosine is a tiny negative
                    // number; the later Abs stops it from reversing the force.
                    fric = Mathf.Min(1 - friction, Mathf.Min(Mathf.Cos(angle), 1));
                    rotateSpeed *= fric;
                }
                else
                {
                    fric = 1 - friction;
                    rotateSpeed *= rotateRate;
                }
                //实现速度的摩擦
                m_force *= Mathf.Abs(fric);
                //实现速度的弹性
                height *= bounciess;
            }
            // Times the new phase from the updated height and acceleration, then moves one step at
            // once.
            InitGrivateTime();
            MoveToTarget(Time.deltaTime);
        }

        /// <summary>
        /// Falling uses the sine of the remaining fraction, so the body goes from height plus the
        /// resting offset down to that offset. Rising uses the cosine, so it climbs from
        /// startHeight to startHeight plus height. For example, a fall with time 0.6, timer 0.3 and
        /// height 2 gives sin(pi/4) · 2 ≈ 1.41 above the offset.
        /// </summary>
        private void MoveToTarget(float deltaTime)
        {
            // This local shadows the field, which is read as this.height below.
            float height = 0f;
            if (grivate_time != 0)
            {
                if (m_isDown)
                {
                    height = Mathf.Sin(grivate_timer / grivate_time * Mathf.PI / 2) * this.height + bodySize.x * 0.3f;
                }
                else
                {
                    height = Mathf.Cos(grivate_timer / grivate_time * Mathf.PI / 2) * this.height;
                    height += startHeight;
                }
            }
            else
            {
                // A rise with no duration moves neither root nor body this frame.
                if (!m_isDown) return;
            }
            // A fall with no duration, or a near-zero result, snaps the body to its resting
            // offset.
            if(height <= 0.002)
            {
                height = bodySize.x * 0.3f;
            }
            // The root moves in the plane, with force z becoming screen y, scaled by frame time.
            transform.localPosition += new Vector3(m_force.x, m_force.z, 0) * deltaTime;
            m_bodyPos = new Vector3(0f, height, 0f);
            body.localPosition = new Vector3(0f, height, 0f);
        }

        /// <summary>
        /// Picks a random spin direction and a speed in degrees per second between 200 and 130 ×
        /// horizontal speed, times rotate_radio. For example, speedX 3 gives a speed between 200
        /// and 390.
        /// </summary>
        private void InitRotation()
        {
            if (Random.Range(0f, 1f) < 0.5f)
            {
                rotateDir = -1;
            }
            else
            {
                rotateDir = 1;
            }

            float speedX = Mathf.Sqrt(m_force.x * m_force.x + m_force.z * m_force.z);
            float speed = Random.Range(200, speedX * 130);
            rotateSpeed = speed * rotate_radio;
        }

        /// <summary>
        /// Spins the body around z and stretches the shadow's x scale to max(width·|cos(angle)|,
        /// height) / width, kept at 0.5 or more. For example, a 1 × 0.4 body at 60° gives max(0.5,
        /// 0.4) = 0.5, and at 0° it gives 1.
        /// </summary>
        private void Rotate(float t)
        {
            body.Rotate(0f, 0f, rotateDir * rotateSpeed * t);
            float radio = (body.localRotation.eulerAngles.z) / 360f;
            float newX = Mathf.Max(bodySize.x * Mathf.Abs(Mathf.Cos(radio * Mathf.PI * 2)), bodySize.y);
            float value = newX / bodySize.x;
            if(value <= 0.5)
            {
                value = 0.5f;
            }
            Vector3 shadowTempScale = shadowScale;
            shadowTempScale.x = shadowScale.x * value;
            shadowCollider.transform.localScale = shadowTempScale;
        }

        /// <summary>
        /// Overlap test on world bounds: the boxes overlap when their centres are closer than half
        /// the summed sizes on both axes.
        /// </summary>
        private bool IsHit(Collider2D other)
        {
            Vector2 shadowSize = shadowCollider.bounds.size;
            Vector3 selfCenter = shadowCollider.bounds.center;
            Vector3 tarCenter = other.bounds.center;
            Vector3 tarSize = other.bounds.size;
            Vector2 distance = new Vector2(Mathf.Abs(selfCenter.x - tarCenter.x), Mathf.Abs(selfCenter.y - tarCenter.y));
            if (distance.x < (tarSize.x + shadowSize.x) / 2 && distance.y < (tarSize.y + shadowSize.y) / 2)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// For wall and move_collider tags, reflects the horizontal force off the face of the other
        /// box that the shadow lies against, then ends the current arc at once.
        /// </summary>
        private void OnTriggerEnter2D(Collider2D other)
        {
            if(isNeedInit)
            {
                return;
            }
            if (other.gameObject.CompareTag("move_collider") || other.gameObject.CompareTag("wall"))
            {
                if(IsHit(other))
                {
                    m_isHit = true;
                    Vector3 shadowPos = transform.localPosition;
                    Vector3 tarPos = other.bounds.center;
                    Vector3 tarExtents = other.bounds.extents;
                    // Angles from the other box's centre to its right-hand corners: +atan(ey/ex)
                    // for the upper corner and its negative for the lower one.
                    Vector2 tanRange = new Vector2(Mathf.Atan(tarExtents.y / tarExtents.x), Mathf.Atan(tarExtents.y / -tarExtents.x));
                    float tan = Mathf.Atan((shadowPos.y - tarPos.y) / (shadowPos.x - tarPos.x));
                    // For example, extents (2, 1) give corners at ±0.46 rad. A shadow at (+1, +3)
                    // from the centre gives atan(3) ≈ 1.25 > 0.46, so it lies on the top face, and
                    // z is made positive.
                    if (shadowPos.x > tarPos.x)
                    {
                        if (tan > tanRange.x)
                        {
                            m_force.z = Mathf.Abs(m_force.z);
                        }
                        else if (tan < tanRange.y)
                        {
                            m_force.z = -Mathf.Abs(m_force.z);
                        }
                        else
                        {
                            m_force.x = Mathf.Abs(m_force.x);
                        }
                    }
                    else if (shadowPos.x < tarPos.x)
                    {
                        // On the left side dx is negative, so the signs flip: above-left gives a
                        // negative angle and below-left a positive one.
                        if (tan < tanRange.y)
                        {
                            m_force.z = Mathf.Abs(m_force.z);
                        }
                        else if (tan > tanRange.x)
                        {
                            m_force.z = -Mathf.Abs(m_force.z);
                        }
                        else
                        {
                            m_force.x = -Mathf.Abs(m_force.x);
                        }
                    }
                    else
                    {
                        // When directly above or below, only the vertical sign is set.
                        if (shadowPos.y > tarPos.y)
                        {
                            m_force.z = Mathf.Abs(m_force.z);
                        }
                        else
                        {
                            m_force.z = -Mathf.Abs(m_force.z);
                        }
                    }
                    // A falling object bounces now, with friction applied, and a rising one starts
                    // to fall.
                    HitGround();
                }
            }
        }

        /// <summary>
        /// Repeats the OnTriggerEnter2D reaction on each overlap step until IsHit first succeeds,
        /// after which m_isHit blocks repeats until an exit. A change to one handler needs the same
        /// change in the other.
        /// </summary>
        private void OnTriggerStay2D(Collider2D other)
        {
            if (isNeedInit)
            {
                return;
            }
            if (!m_isHit)
            {
                if (other.gameObject.CompareTag("move_collider") || other.gameObject.CompareTag("wall"))
                {
                    if (IsHit(other))
                    {
                        m_isHit = true;
                        Vector3 shadowPos = transform.localPosition;
                        Vector3 tarPos = other.bounds.center;
                        Vector3 tarExtents = other.bounds.extents;
                        Vector2 tanRange = new Vector2(Mathf.Atan(tarExtents.y / tarExtents.x), Mathf.Atan(tarExtents.y / -tarExtents.x));
                        float tan = Mathf.Atan((shadowPos.y - tarPos.y) / (shadowPos.x - tarPos.x));
                        if (shadowPos.x > tarPos.x)
                        {
                            if (tan > tanRange.x)
                            {
                                m_force.z = Mathf.Abs(m_force.z);
                            }
                            else if (tan < tanRange.y)
                            {
                                m_force.z = -Mathf.Abs(m_force.z);
                            }
                            else
                            {
                                m_force.x = Mathf.Abs(m_force.x);
                            }
                        }
                        else if (shadowPos.x < tarPos.x)
                        {
                            if (tan < tanRange.y)
                            {
                                m_force.z = Mathf.Abs(m_force.z);
                            }
                            else if (tan > tanRange.x)
                            {
                                m_force.z = -Mathf.Abs(m_force.z);
                            }
                            else
                            {
                                m_force.x = -Mathf.Abs(m_force.x);
                            }
                        }
                        else
                        {
                            if (shadowPos.y > tarPos.y)
                            {
                                m_force.z = Mathf.Abs(m_force.z);
                            }
                            else
                            {
                                m_force.z = -Mathf.Abs(m_force.z);
                            }
                        }
                        HitGround();
                    }
                }
            }

        }

        /// <summary>
        /// Any trigger exit, of any tag, re-arms the reaction.
        /// </summary>
        void OnTriggerExit2D(Collider2D other)
        {
            m_isHit = false;
        }

        /// <summary>
        /// Destroys the object when isCanDestroySelf is set. Otherwise it marks the object over, so
        /// a pooled instance is recycled by FragmentMgr about a second later.
        /// </summary>
        [DoNotRenameAttribute]
        private void DestorySelf()
        {
            if(isCanDestroySelf)
            {
                Destroy(gameObject);
            }
            else
            {
                Over();
            }
        }

        /// <summary>
        /// Turns this instance into a copy of the given prefab: tuning values, name, scales,
        /// collider shapes, sprites and colours. The prefab needs noumenon and shadow children.
        /// </summary>
        public void Clone(PhysicalSimulate other)
        {
            BoxCollider2D otherBodyCollider = other.transform.Find("noumenon").GetComponent<BoxCollider2D>();
            BoxCollider2D otherShadowCollider = other.transform.Find("shadow").GetComponent<BoxCollider2D>();
            SpriteRenderer otherBodySpriteRender = other.transform.Find("noumenon").GetComponentInChildren<SpriteRenderer>();
            SpriteRenderer otherShadowSpriteRender = other.transform.Find("shadow").GetComponentInChildren<SpriteRenderer>();
            BASE_BOUNCIESS = other.BASE_BOUNCIESS;
            BASE_ROTATERATE = other.BASE_ROTATERATE;
            rotate_radio = other.rotate_radio;
            friction = other.friction;
            force = other.force;
            mass = other.mass;
            
            air_resistance = other.air_resistance;

            transform.localScale = other.transform.localScale;
            transform.name = other.transform.name;
            body.transform.localScale = otherBodySpriteRender.transform.localScale;
            bodyCollider.size = otherBodyCollider.size;
            bodyCollider.offset = otherBodyCollider.offset;
            bodySpriteRender.sprite = otherBodySpriteRender.sprite;
            bodySpriteRender.color = otherBodySpriteRender.color;

            shadowSpriteRender.transform.localScale = otherShadowSpriteRender.transform.localScale;
            shadowCollider.size = otherShadowCollider.size;
            shadowCollider.offset = otherShadowCollider.offset;
            shadowSpriteRender.sprite = otherShadowSpriteRender.sprite;
            shadowSpriteRender.color = otherShadowSpriteRender.color;

            // Rebuilds the cached size and derived values, as Awake does, from the copied
            // settings.
            bodySize = bodyCollider.bounds.size;
            shadowScale = shadowCollider.transform.localScale;
            m_isHit = false;

            mass_rate = 1 / mass / air_resistance;
            bounciess = BASE_BOUNCIESS * mass_rate;
            rotateRate = BASE_ROTATERATE;
        }

        /// <summary>
        /// Prepares an instance handed out by GetFragment: restores full opacity, clears the flags
        /// and sets isNeedInit.
        /// </summary>
        public void Reuse()
        {
            isOver = false;
            isCanReuse = false;
            isNeedInit = true;
            m_hide = false;
            m_isHit = false;
            reuseTimer = 0;
            bodySpriteRender.color = new Color(bodySpriteRender.color.r, bodySpriteRender.color.g, bodySpriteRender.color.b, 1);
            shadowSpriteRender.color = new Color(shadowSpriteRender.color.r, shadowSpriteRender.color.g, shadowSpriteRender.color.b, 1);
        }

        /// <summary>
        /// Starts FragmentMgr's one-second recycle countdown.
        /// </summary>
        void Over()
        {
            isOver = true;
            reuseTimer = 0;
        }

        /// <summary>
        /// Restores full opacity after the fade and makes the instance available to GetFragment.
        /// </summary>
        public void SetCanReuse()
        {
            bodySpriteRender.color = new Color(bodySpriteRender.color.r, bodySpriteRender.color.g, bodySpriteRender.color.b, 1);
            shadowSpriteRender.color = new Color(shadowSpriteRender.color.r, shadowSpriteRender.color.g, shadowSpriteRender.color.b, 1);
            reuseTimer = 0;
            isOver = false;
            isCanReuse = true;
            m_isHit = false;
            m_hide = false;
        }
    }
}
