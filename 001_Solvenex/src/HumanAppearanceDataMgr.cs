/*
 * Holds inspector-filled appearance pools for men, women and NPC gear and turns Unity Random draws
 * into picks from them. Every pick uses UnityEngine.Random, so the results follow whatever seed
 * the caller set, as HumanAppearance does with InitState. The list pickers index with
 * Random.Range(0, Count) and need a non-empty list. SkinColorSprite, NpcHelmet and NpcCloth are
 * serializable records for editing in the inspector. HumanAppearanceSpriteData holds the sprite
 * and NPC lists with no methods.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Solvenex
{
	public class HumanAppearanceDataMgr : MonoBehaviour {

		public List<Color> hair_color;
		public List<Sprite> man_haircuts;
		public List<Sprite> man_eyes;
		public List<Sprite> man_faceFeature;

		public List<SkinColorSprite> man_skin_sprites;

		/// <summary>
		/// This is a chance out of 100 checked against Random.Range(0,100), which yields 0 to 99. A
		/// value of 50 gives 50%, 0 gives never, and 100 or more gives always.
		/// </summary>
		public int man_FaceFeature_prob = 50;

		public List<Sprite> woman_haircuts;
		public List<Sprite> woman_eyes;
		public List<Sprite> woman_faceFeature;

		public List<SkinColorSprite> woman_skin_sprites;

		public int woman_FaceFeature_prob = 50;

		public List<NpcHelmet> npc_helmets;
		public List<NpcCloth> npc_clothes;

		public Sprite getRandomSprite(List<Sprite> appearance){
			// The integer Range excludes its maximum, so the index runs from 0 to Count-1. An
			// empty list yields index 0 and the lookup throws.
			int index = Random.Range(0,appearance.Count);
			return appearance[index];
		}
		public bool isManHasFaceFeature(){
			if(Random.Range(0,100) < man_FaceFeature_prob){
				return true;
			}
			return false;
		}
		public bool isWomanHasFaceFeature(){
			if(Random.Range(0,100) < woman_FaceFeature_prob){
				return true;
			}
			return false;
		}

		//============================================
		// Get sprite by both sex and skin color
		//============================================
		public SkinColorSprite getSkinSpriteBySkinColor(Sex sex , SkinColor skin){
			// Any sex other than MALE uses the woman list. The first entry matching the skin
			// colour wins, and null is returned when none match.
			List<SkinColorSprite> skin_sprites = null;
			if(Sex.MALE==sex){
				skin_sprites = man_skin_sprites;
			}
			else{
				skin_sprites = woman_skin_sprites;
			}

			foreach(SkinColorSprite s in skin_sprites){
				if(s.color==skin){
					return s;
				}
			}
			return null;
		}

		//=========================================
		// Get random skin color
		//=========================================
		public SkinColor getRandomSkinColor(){
			//yellow 40% white 30% brown 30%
			int pct_yellow = 40;
			int pct_white = 30;
			int pct_brown = 30;

			// Draws 0 to 39 give Yellow, 40 to 69 give White and 70 to 99 give Brown. The final
			// branch is reached only if the three percentages total less than 100.
			int random = Random.Range(0,100);
			if(random < pct_yellow){
                return SkinColor.Yellow;
			}
			else if( random < pct_yellow+pct_white ){
				return SkinColor.White;
			}
			else if( random < pct_yellow+pct_white+pct_brown ){
				return SkinColor.Brown;
			}
			else{
				return SkinColor.Yellow;
			}
		}
		//=========================================
		// Get Random sex
		//=========================================
		public Sex getRandomSex(){
			int pct_man = 75;

			// Draws 0 to 74 give MALE and 75 to 99 give FEMALE.
			if(Random.Range(0,100) < pct_man){
				return Sex.MALE;
			}
			else{
				return Sex.FEMALE;
			}

		}
		public Color getRandomHairColor(){
			int index = Random.Range(0 , hair_color.Count );
			return hair_color[index];
		}
		//======================================
		// return NPCHelmet if random porb is less than  50%
		// or return null if porb is more than 50% 
		//======================================
		public NpcHelmet getRandomNpcHelmet(){
			int prob = 50;
			// Half the draws return null, meaning no helmet.
			if(Random.Range(0,100) < prob){
				int index = Random.Range(0,npc_helmets.Count);
				return npc_helmets[index];
			}
			return null;
		}

		public NpcCloth GetRandomNpcCloth(){
			int prob = 50;
			// Never returns null. The other half of the draws return the first entry; for example,
			// with 4 clothes entry 0 comes up 50% + 12.5% = 62.5% of the time.
			if(Random.Range(0,100) < prob){
				int index = Random.Range(0,npc_clothes.Count);
				return npc_clothes[index];
			}
			return npc_clothes[0];
		}
	}


	//==================================
	//  skin color and sprite
	//==================================
	[System.Serializable]
	public class SkinColorSprite
	{
		public SkinColor color;
		public Sprite head;
		public Sprite body;
		public Sprite hand;
	}

	[System.Serializable]
	public class NpcHelmet{
		public Sprite helmet;
		public Color helmet_color;
		public Sprite hair;
	}


	[System.Serializable]
	public class NpcCloth{
		public Sprite cloth;
		public Color cloth_color;
	}

    //=============================================
    // store all sprite data
    //=============================================    
	public class HumanAppearanceSpriteData : MonoBehaviour{
		public List<Sprite> man_haircuts;
		public List<Sprite> man_eyes;
		public List<Sprite> man_faceFeature;
		
		public List<SkinColorSprite> man_skin_sprites;

		public List<Sprite> woman_haircuts;
		public List<Sprite> woman_eyes;
		public List<Sprite> woman_faceFeature;

		public List<SkinColorSprite> woman_skin_sprites;

		public List<NpcHelmet> npc_helmets;
		public List<NpcCloth> npc_clothes;
	}
}
