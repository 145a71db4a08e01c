/*
 * Builds a human's look from a networked seed and swaps its equipment sprites. Awake caches child
 * transforms under noumenon, and Start finds the DDSystem and the Entity. Update waits for an
 * active photon view and a nonzero Sync_Seed, then derives DNA and runs setupAppearance once.
 * setupAppearance seeds Unity's Random with DNA so every peer picks the same sex, skin, hair, eyes
 * and face feature. Callers save and restore Random.state around it so other random use is left
 * undisturbed. changeArmor, changeWeapon and the show/hide methods later override or toggle those
 * parts.
 */
using UnityEngine;
using Photon.Pun;

namespace Solvenex
{
	//==================================
	// Player appearance setup
	//==================================
	public class HumanAppearance : MonoBehaviourPun {
		/// <summary>
		/// NonSerialized keeps this out of saved scene and prefab data. The value -1 means not yet
		/// derived; derived values run from 0 to 999.
		/// </summary>
		[System.NonSerialized]
		public int DNA = -1;

		/// <summary>
		/// Used as set only when isSexRandom is false; otherwise setupAppearance overwrites it.
		/// </summary>
		public Sex sex;
		public bool isSexRandom = true;

		public bool random_eyes = true;
		public bool random_hair = true;
		public bool random_faceFeature = true;
		/// <summary>
		/// Used as set only when isSkinColorRandom is false.
		/// </summary>
		public SkinColor skinColor;
		public bool isSkinColorRandom = true;
		public bool isHairColorRandom = true;
		/// <summary>
		/// Also tints the face feature whenever one is picked, even if isHairColorRandom is false.
		/// </summary>
		public Color hair_color;
		public bool isClothesRandom = false;

		protected Transform eyes;
		protected Transform faceFeature;
		protected Transform head;
		protected Transform body;
		protected Transform shoulder;

		protected Transform Lhand;
		protected Transform Rhand;
		protected Transform lWeapon;
		protected Transform rWeapon;
		protected Transform hair;
		protected Transform helmet;
		protected Transform clothes;
		protected Transform Lfoot;
		protected Transform Rfoot;
		

		protected DDSystem ddSystem;

		protected SkinColorSprite skinSprite;

		/// <summary>
		/// Holds the hair sprite chosen or found at setup. changeArmor restores it when no haircut
		/// sprite is given.
		/// </summary>
		protected Sprite initialHairSprite;

		/// <summary>
		/// One-shot guard for the setup in Update. CmdChangeAppearance clears it so setup runs
		/// again.
		/// </summary>
		private bool isSetupAppearance = false;

		private Entity creature;
		

		protected virtual void Awake(){
			// transform.Find returns null for a missing path. setupAppearance checks most of these
			// parts, but changeArmor, the hair and helmet toggles, ChangeHairColor and
			// ResetWeaponPos expect them to exist.
			eyes = transform.Find("noumenon/body/head/eyes");
			faceFeature = transform.Find("noumenon/body/head/faceFeature");
			head = transform.Find("noumenon/body/head");
			body = transform.Find("noumenon/body");
			shoulder = transform.Find("noumenon/body/shoulderArmor");

			Lhand = transform.Find("noumenon/Lhand");
			Rhand = transform.Find("noumenon/Rhand/");
			lWeapon = transform.Find("noumenon/Lhand/Lweapon");
			rWeapon = transform.Find("noumenon/Rhand/Rweapon");
			hair = transform.Find("noumenon/body/head/hair");
			helmet = transform.Find("noumenon/body/head/helmet");
			clothes = transform.Find("noumenon/body/clothes");
			Lfoot = transform.Find("noumenon/Lfoot");
			Rfoot = transform.Find("noumenon/Rfoot");
		}

		protected virtual  void Start () {
			if(ddSystem==null){
				// Skipped when ddSystem is already set.
				ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
			}
			creature = GetComponent<Entity>();
		}
		

		protected virtual void Update () {
			if(photonView==null) return;
			if(photonView.isActived==false ) return;
			if(creature==null) return;

			// A Sync_Seed of 0 counts as not yet synced, so setup waits for a real seed.
			if(isSetupAppearance==false && creature.Sync_Seed!=0){
				isSetupAppearance = true;

				// InitState inside setupAppearance reseeds the global generator. Restoring the
				// saved state afterwards keeps later random calls elsewhere from being tied to
				// DNA.
				Random.State state_backup = Random.state;
				setupDNA();
				setupAppearance();
				Random.state = state_backup;
			}
		}

		protected virtual void setupDNA(){
			// C# remainder keeps the sign. For example, Sync_Seed -12345 gives -345, and Abs makes
			// DNA 345.
			DNA = Mathf.Abs(creature.Sync_Seed % 1000);
		}

		/// <summary>
		/// Applies a caller-given seed at once instead of waiting for Update. It uses the same
		/// mapping; for example, seed 2500 gives DNA 500. isSetupAppearance is left unchanged.
		/// </summary>
		public void ResetAppearent(int seed){
			DNA = Mathf.Abs(seed % 1000);

			Random.State state_backup = Random.state;

			// Note: should apply new DNA  for reset appearance;
				setupAppearance();

			Random.state = state_backup;
		}

        //==================================
        // setup the basic appearance: if not armor seted
        //==================================
		protected virtual void setupAppearance(){

			// Returns early, leaving every part unchanged, when the system object, DDSystem or
			// appearance manager is missing.
			GameObject system_obj = GameObject.Find("system");
			if(system_obj==null) return;

			if(ddSystem==null){
				ddSystem = system_obj.GetComponent<DDSystem>();
			}
			if(ddSystem==null) return;
			if(ddSystem.humanAppearanceMgr==null) return;

			//Note: to ensure each peer has same appearance, set random seed using DNA.
			Random.InitState( DNA );

			// The sequence of Random draws below is part of the result. Adding, removing or
			// reordering a draw changes what every DNA produces, so all peers must run the same
			// code.
			if(isSexRandom){
				sex = ddSystem.humanAppearanceMgr.getRandomSex();
			}

			if(isSkinColorRandom){
				skinColor = ddSystem.humanAppearanceMgr.getRandomSkinColor();
			}
			// Needs sex and skin colour decided first. A null result, when no entry matches,
			// leaves head, body and hands unchanged below.
			skinSprite = ddSystem.humanAppearanceMgr.getSkinSpriteBySkinColor(sex,skinColor);

			if(isHairColorRandom){
				hair_color = ddSystem.humanAppearanceMgr.getRandomHairColor();
			}

			//a man.
			if(Sex.MALE==sex)
			{
				if(random_eyes){
					if(null!=eyes){
						eyes.GetComponent<SpriteRenderer>().sprite = ddSystem.humanAppearanceMgr.getRandomSprite( ddSystem.humanAppearanceMgr.man_eyes );
					}
				}

				if(random_hair){
					if(null!=hair){
						// The chosen haircut is remembered so changeArmor can restore it.
						initialHairSprite = ddSystem.humanAppearanceMgr.getRandomSprite( ddSystem.humanAppearanceMgr.man_haircuts );
						hair.GetComponent<SpriteRenderer>().sprite =  initialHairSprite;
					}
				}
				else{
					if(null!=hair){
						// Without a random haircut, the prefab's own hair sprite becomes the one
						// to restore.
						initialHairSprite = hair.GetComponent<SpriteRenderer>().sprite;
					}
				}

				if(random_faceFeature){
					if(null!=faceFeature){
						// This is one more Random draw. When it fails, the face feature sprite is
						// cleared to show nothing.
						if(ddSystem.humanAppearanceMgr.isManHasFaceFeature()){
							faceFeature.GetComponent<SpriteRenderer>().sprite = ddSystem.humanAppearanceMgr.getRandomSprite( ddSystem.humanAppearanceMgr.man_faceFeature );
							faceFeature.GetComponent<SpriteRenderer>().color = hair_color;
						}
						else{
							faceFeature.GetComponent<SpriteRenderer>().sprite = null;
						}
					}
				}

			}
			else if(Sex.FEMALE==sex)
			{
				if(random_eyes){
					if(null!=eyes){
						eyes.GetComponent<SpriteRenderer>().sprite = ddSystem.humanAppearanceMgr.getRandomSprite( ddSystem.humanAppearanceMgr.woman_eyes );
					}
				}

				if(random_hair){
					if(null!=hair){
						initialHairSprite = ddSystem.humanAppearanceMgr.getRandomSprite( ddSystem.humanAppearanceMgr.woman_haircuts );
						hair.GetComponent<SpriteRenderer>().sprite = initialHairSprite;
					}
				}
				else{
					if(null!=hair){
						initialHairSprite = hair.GetComponent<SpriteRenderer>().sprite;
					}
				}

				if(random_faceFeature){
					if(null!=faceFeature){
						if(ddSystem.humanAppearanceMgr.isWomanHasFaceFeature()){
							faceFeature.GetComponent<SpriteRenderer>().sprite = ddSystem.humanAppearanceMgr.getRandomSprite( ddSystem.humanAppearanceMgr.woman_faceFeature );
							faceFeature.GetComponent<SpriteRenderer>().color = hair_color;
						}
						else{
							faceFeature.GetComponent<SpriteRenderer>().sprite = null;
						}
					}
				}

			}

			if(skinSprite!=null){
				if(null!=head){
					head.GetComponent<SpriteRenderer>().sprite = skinSprite.head;
				}
				if(null!=body){
					body.GetComponent<SpriteRenderer>().sprite = skinSprite.body;
				}
				if(null!=Lhand){
					Lhand.GetComponent<SpriteRenderer>().sprite = skinSprite.hand;
				}
				if(null!=Rhand){
					Rhand.GetComponent<SpriteRenderer>().sprite = skinSprite.hand;
				}
			}

			// Hair is tinted only when its colour is random; otherwise it keeps the renderer's
			// existing colour.
			if(isHairColorRandom){
				if(null!=hair){
					hair.GetComponent<SpriteRenderer>().color = hair_color;
				}
			}

			if(isClothesRandom){
				if(null!=clothes){
					// GetRandomNpcCloth returns an entry in every case, so the list must not be
					// empty.
					NpcCloth npc_cloth = ddSystem.humanAppearanceMgr.GetRandomNpcCloth();
					clothes.GetComponent<SpriteRenderer>().sprite = npc_cloth.cloth;
					clothes.GetComponent<SpriteRenderer>().color = npc_cloth.cloth_color;
				}
			}
		}

		//============================
		// Change Weapon
		//============================
		public void changeWeapon(GameObject main_hand_prefab , GameObject off_hand_prefab ){
			//lweapon
			for(int i=0;i<lWeapon.childCount;i++){
				Transform o = lWeapon.GetChild(i);
				// Children whose name contains Leffect are kept and all others are removed.
				// Destroy takes effect at the end of the frame, so childCount and the indices stay
				// stable during the loop.
				if(o.name.Contains("Leffect")==false){
					Destroy( o.gameObject );
				}
			}
			
			for(int i=0;i<rWeapon.childCount;i++){
				Transform o = rWeapon.GetChild(i);
				if(o.name.Contains("Reffect")==false){
					Destroy( o.gameObject );
				}
			}

			//set new fab
			if(null!=main_hand_prefab){
				GameObject o = GameObject.Instantiate( main_hand_prefab ) as GameObject;
				// Strips the Clone suffix so the child's name matches the prefab.
				o.transform.name = o.transform.name.Replace("(Clone)","");

				// The main-hand weapon goes under rWeapon. Local x and y are set to 0, z comes
				// from the prefab, and the prefab's local scale and local rotation are applied
				// last.
				o.transform.parent = rWeapon;
				Vector3 pos = o.transform.localPosition;
				pos.x = 0.0f;
				pos.y =  0.0f;
				pos.z = main_hand_prefab.transform.localPosition.z;
				o.transform.localPosition = pos;
				o.transform.rotation = o.transform.parent.rotation;
				
				o.transform.localScale = main_hand_prefab.transform.localScale;
				o.transform.localRotation = main_hand_prefab.transform.localRotation;

				// The weapon's particle child starts switched off.
				if(o.transform.Find("particle")!=null){
					o.transform.Find("particle").gameObject.SetActive(false);
				}

				if(GetComponent<HeroBase>()!=null){
					// May store null if the prefab has no WeaponImbue.
					GetComponent<HeroBase>().weaponImbue_rHand = o.GetComponent<WeaponImbue>();
				}

			}

			if(null!=off_hand_prefab){
				GameObject o = GameObject.Instantiate( off_hand_prefab ) as GameObject;
				o.transform.name = o.transform.name.Replace("(Clone)","");

				// The off-hand weapon goes under lWeapon and is placed the same way as the
				// main-hand one, without the particle step.
				o.transform.parent = lWeapon;
				Vector3 pos = o.transform.localPosition;
				pos.x = 0.0f;
				pos.y =  0.0f;
				pos.z = off_hand_prefab.transform.localPosition.z;
				o.transform.localPosition = pos;
				o.transform.rotation = o.transform.parent.rotation;

				o.transform.localScale = off_hand_prefab.transform.localScale;
				o.transform.localRotation = off_hand_prefab.transform.localRotation;

				if(GetComponent<HeroBase>()!=null){
					GetComponent<HeroBase>().weaponImbue_lHand = o.GetComponent<WeaponImbue>();
				}
			}
		}//changeWeapon

		//============================
		// change Armor
		//============================
		public void changeArmor( Sprite helmet_sprite  , Sprite clothes_sprite , Sprite shoulder_sprite, Sprite haircut_sprite , Sprite hand_sprite , Sprite foot_sprite){
			// Helmet and clothes take the given sprite even when it is null, which shows nothing.
			// A null haircut or hand falls back to the setup sprites, a null foot leaves the feet
			// as they are, and the shoulder is set only if that part exists.
			helmet.GetComponent<SpriteRenderer>().sprite = helmet_sprite;
			clothes.GetComponent<SpriteRenderer>().sprite = clothes_sprite;
			
			if(null!=haircut_sprite){
				hair.GetComponent<SpriteRenderer>().sprite = haircut_sprite;
			}
			else{
				if(initialHairSprite!=null){
					hair.GetComponent<SpriteRenderer>().sprite = initialHairSprite;
				}
			}
			
			if(null!=hand_sprite){
				Lhand.GetComponent<SpriteRenderer>().sprite = hand_sprite;
				Rhand.GetComponent<SpriteRenderer>().sprite = hand_sprite;
			}
			else{
				if(skinSprite!=null){
					Lhand.GetComponent<SpriteRenderer>().sprite = skinSprite.hand;
					Rhand.GetComponent<SpriteRenderer>().sprite = skinSprite.hand;
				}
			}

			if(null!=foot_sprite){
				Lfoot.GetComponent<SpriteRenderer>().sprite = foot_sprite;
				Rfoot.GetComponent<SpriteRenderer>().sprite = foot_sprite;
			}
			if(null!=shoulder){
				shoulder.GetComponent<SpriteRenderer>().sprite = shoulder_sprite;
			}
		}

		public void showHair(){
			hair.gameObject.SetActive(true);
		}
		public void hideHair(){
			hair.gameObject.SetActive(false);
		}

		/// <summary>
		/// Tints both the hair and the face feature and stores the colour. It then sends
		/// ChangeheadPortrait to this object's components; a missing receiver is not an error.
		/// </summary>
		public void ChangeHairColor(Color hairColor){
			hair.GetComponent<SpriteRenderer>().color = hairColor;
			faceFeature.GetComponent<SpriteRenderer>().color = hairColor;
			hair_color = hairColor;
			this.SendMessage("ChangeheadPortrait",SendMessageOptions.DontRequireReceiver);
		}

		/// <summary>
		/// The next Update with a nonzero Sync_Seed runs setupDNA and setupAppearance again.
		/// </summary>
		private void CmdChangeAppearance(int dna){
			isSetupAppearance = false;
			DNA = dna;
		}


		/// <summary>
		/// Activates every child of both holders, effect children included.
		/// </summary>
		public void ShowWeapon(){
			if(lWeapon!=null){
				for(int i=0;i<lWeapon.childCount;i++){
					lWeapon.GetChild(i).gameObject.SetActive(true);
				}
			}
			if(rWeapon!=null){
				for(int i=0;i<rWeapon.childCount;i++){
					rWeapon.GetChild(i).gameObject.SetActive(true);
				}
			}
		}
		
		public void HideWeapon(){
			if(lWeapon!=null){
				for(int i=0;i<lWeapon.childCount;i++){
					lWeapon.GetChild(i).gameObject.SetActive(false);
				}
			}
			if(rWeapon!=null){
				for(int i=0;i<rWeapon.childCount;i++){
					rWeapon.GetChild(i).gameObject.SetActive(false);
				}
			}
		}

		public void ShowHelmet(){
			helmet.gameObject.SetActive(true);
		}

		public void HideHelmet(){
			helmet.gameObject.SetActive(false);
		}

		/// <summary>
		/// Moves the holders back to local x and y of 0 and keeps their z.
		/// </summary>
		public void ResetWeaponPos(){
			Vector3 pos = lWeapon.localPosition;
			pos.x = 0.0f;
			pos.y = 0.0f;
			lWeapon.localPosition = pos;

			pos = rWeapon.localPosition;
			pos.x = 0.0f;
			pos.y = 0.0f;
			rWeapon.localPosition = pos;
		}
	}
}
