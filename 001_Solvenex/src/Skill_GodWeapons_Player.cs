/*
 * Sets up a creature on Start: it caches the system object and its sibling components, puts its
 * MonsterAnim into the unactivated state and hides the body collider for 10 s. Update runs
 * Update_HotFix only on the master client.
 */
using ExitGames.Client.Photon;
using Photon.Pun;
using UnityEngine;

namespace Solvenex
{
    public class Skill_GodWeapons_Player : Creature
    {
        private DDSystem _ddSystem;

        private Monster _monster;
        private MonsterAnim _monsterAnim;
        private BodyCollideDetector _bodyCollideDetector;
        private Extra_DamageObject _extraDamageObject;

        private DamageInfo _damageInfo;

        private Animator _animator;


        protected override void Start()
        {
            base.Start();

            _ddSystem = GameObject.Find("system").GetComponent<DDSystem>();

            _monster = GetComponent<Monster>();
            _monsterAnim = GetComponent<MonsterAnim>();
            _monsterAnim.unactivated();
            _bodyCollideDetector = transform.Find("noumenon").GetComponent<BodyCollideDetector>();
            _extraDamageObject = GetComponent<Extra_DamageObject>();
            _damageInfo = transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            _animator = GetComponent<Animator>();

            // Keeps the body collider hidden for the first 10 s after spawning.
            SetBodyColliderHideTime(10f);

            Start_HotFix();
        }

        void Start_HotFix()
        {

        }

        protected override void Update()
        {
            // Non-master clients return before Update_HotFix, and base.Update is not called here.
            if (!PhotonNetwork.IsMasterClient)
                return;

            Update_HotFix();
        }

        void Update_HotFix()
        {

        }
    }
}
