/*
 * Lights the owner hero's weapon effect and lays a fixed pattern of burning ground flames ahead of
 * the hero. InitExtraObj records the hero's position as the pattern origin, finds the weapon
 * effect and computes per-flame damage, sets a one-second removal countdown, then calls SetOnFire.
 * SetOnFire places 14 flames: two at each end column, three in each of the three middle columns,
 * and one at the origin. Each flame comes from the effects manager and gets damage, tag, attacker
 * and a burn debuff through DamageInfoSettingFrame. OnDestroy switches the weapon effect back off.
 * The tuning values, origin and computed damage are written to and read back from the save state
 * under string keys.
 */
using DrareRix;
using UnityEngine;

namespace Solvenex
{
	/// <summary>
	/// 龍息彈(徐福)(Dragon Breath Bullet)
	/// </summary>
	public class Skill_DragonBreathBullet : ExtraObjInNet
	{
		public float frameDamageFactor = 0.1f; //威力數值 (攻击力 * frameDamageFactor)
		public string groundFrameEffectName = "ignition_fire_burstCharge"; //点燃小粒子特效
		public string weaponPath = "noumenon/Rhand/Rweapon";
		public string weaponEffectPath = "skillEffect";

		private Transform weaponEffect; //武器光效
		private Vector3 startPosition = Vector3.zero;
		/// <summary>
		/// Per-flame damage, overwritten in InitExtraObj from the owner's attack.
		/// </summary>
		private int frameDamage = 1; //顆粒威力
		/// <summary>
		/// Distance between flame columns, and the unit for vertical offsets within a column.
		/// </summary>
		private float frameSpacing = 0.8f;
		private const int frameRowNum = 5;
		#region Override methods
		protected override void Start()
		{
			base.Start();
		}

		/// <summary>
		/// 初始化拓展对象
		/// </summary>
		protected override void InitExtraObj()
		{
			base.InitExtraObj();

			// 位置置中
			startPosition = OwnerHero.transform.position;
			// 找武器
			weaponEffect = FindEffectTransform(weaponPath, weaponEffectPath);
			// 威力
			frameDamage = (int)(OwnerHero.propertiesInspector.attack * frameDamageFactor);

			destroy_timer = 1.0f;
			SetOnFire();
		}
		
		protected override void Update()
		{
			base.Update();
		}

		protected override void OnDestroy()
		{
			if (weaponEffect != null)
				weaponEffect.gameObject.SetActive(false);

			base.OnDestroy();
		}
		#endregion

		/// <summary>
		/// 設定火燄陷阱
		/// </summary>
		private void SetOnFire()
		{
			if (ddSystem == null || OwnerHero == null)
				return;
			// Without a weapon effect, no flames are laid at all, not just the glow.
			if (weaponEffect == null)
				return;

			weaponEffect.gameObject.SetActive(true);
			
			// 地上火燄陷阱
			for (int i = 1; i <= frameRowNum; ++i)
			{
                // End columns get two flames half a spacing above and below the centre line,
                // middle columns three at 0 and at one full spacing up and down. With spacing 0.8,
                // column 1 sits at x 0.8 with y ±0.4, and column 3 at x 2.4 with y 0 and ±0.8;
                // column 5 reaches x 4.0.
                if ( i == 1 || i == frameRowNum )
                {
                    CreateFrame(new Vector3(i*frameSpacing, frameSpacing * 0.5f, 0));
                    CreateFrame(new Vector3(i * frameSpacing, -frameSpacing * 0.5f, 0));

                }
                else
                {
                    CreateFrame(new Vector3(i * frameSpacing, 0, 0));
                    CreateFrame(new Vector3(i * frameSpacing, frameSpacing, 0));
                    CreateFrame(new Vector3(i * frameSpacing, -frameSpacing, 0));
                }
            }
			// One more flame sits on the origin itself.
			CreateFrame(Vector3.zero);
		}

		/// <summary>
		/// 創建火顆粒
		/// </summary>
		private void CreateFrame(Vector3 relativePosition)
		{
			GameObject frameEffect = ddSystem.effectsMgr.getEffectByName(groundFrameEffectName);
			// If the effects manager returns nothing, that flame is skipped and the rest of the
			// pattern still spawns.
			if (frameEffect)
			{
				DamageInfoSettingFrame(frameEffect);
				// The integer direction scales the whole offset, so facing -1 turns (2.4, 0.8, 0)
				// into (-2.4, -0.8, 0). The pattern is symmetric in y, so in effect only its x
				// side flips.
				frameEffect.transform.position = startPosition + OwnerHero.getDir() * relativePosition;
			}
		}

		/// <summary>
		/// 設定顆粒傷害
		/// </summary>
		private void DamageInfoSettingFrame(GameObject frameEffect)
		{
			Transform creature_hero = OwnerHero.GetComponent<Creature>().transform;
			DamageInfo damageInfo = null;
			if (frameEffect.transform.Find("noumenon/damageObject") != null)
			{
				damageInfo = frameEffect.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
			}
			// Flames deal the fixed per-flame damage with no stagger (hard value 0) and hit in
			// both directions.
			damageInfo.damage = frameDamage;
			damageInfo.hard_value = 0;
			damageInfo.tag = "mDamage_collider";
			damageInfo.creature = creature_hero;
			damageInfo.atk_dir = ActionInfo.AttackDir.Both;
			// The burn debuff is built from the same per-flame damage.
			damageInfo.debuff_obj = Debuff.DebuffInfo.GetDebuffInfoByType(Debuff.DebuffType.Burned, frameDamage, -1, -1);
		}

		/// <summary>
		/// 找武器的特效物件
		/// </summary>
		/// <param name="objPath">武器物件位置</param>
		/// <param name="effectPath">武器特效路径</param>
		private Transform FindEffectTransform(string objPath, string effectPath)
		{
			WeaponImbue weaponObj = null;
			// Returns null when either the weapon path or a WeaponImbue under it is missing;
			// otherwise it looks up the effect path under the WeaponImbue's own transform.
			if (OwnerHero.transform.Find(objPath) != null)
            {
                weaponObj = OwnerHero.transform.Find(objPath).GetComponentInChildren<WeaponImbue>();
            }
			if (weaponObj == null)
				return null;

			return weaponObj.transform.Find(effectPath);
		}


        public override void SetSaveState(TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);

            saveDict.SetAttribute("frameDamageFactor", frameDamageFactor);
            // String fields go through ParseToLudeoNull on save and ParseFromLudeoNull on restore,
            // so the two calls must stay paired for each key.
            saveDict.SetAttribute("groundFrameEffectName", ND.Utility.ParseToLudeoNull(groundFrameEffectName));
            saveDict.SetAttribute("weaponPath", ND.Utility.ParseToLudeoNull(weaponPath));
            saveDict.SetAttribute("weaponEffectPath", ND.Utility.ParseToLudeoNull(weaponEffectPath));
            saveDict.SetAttribute("startPosition", startPosition);
            saveDict.SetAttribute("frameDamage", frameDamage);
            saveDict.SetAttribute("frameSpacing", frameSpacing);
            
        }

        public override void RestoreState(TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);

            saveDict.TryGetAttribute("frameDamageFactor", out frameDamageFactor);
            string groundFrameEffectNameStr;
            saveDict.TryGetAttribute("groundFrameEffectName", out groundFrameEffectNameStr);
            groundFrameEffectName = ND.Utility.ParseFromLudeoNull(groundFrameEffectNameStr);
            string weaponPathStr;
            saveDict.TryGetAttribute("weaponPath", out weaponPathStr);
            weaponPath = ND.Utility.ParseFromLudeoNull(weaponPathStr);
            string weaponEffectPathStr;
            saveDict.TryGetAttribute("weaponEffectPath", out weaponEffectPathStr);
            weaponEffectPath = ND.Utility.ParseFromLudeoNull(weaponEffectPathStr);
            saveDict.TryGetAttribute("startPosition", ref startPosition);
            saveDict.TryGetAttribute("frameDamage", out frameDamage);
            saveDict.TryGetAttribute("frameSpacing", out frameSpacing);
        }
    }
}
