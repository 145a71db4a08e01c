/*
 * Dyes the drinker's hair a random colour. DrinkPotion blocks input, picks a colour with Random
 * seeded from the drink seed, and shows a colour burst tinted that colour. After the burst's own
 * duration it recolours the hair, syncs the ColorBean, waits 0.4 s and has a living owner speak.
 * It then restores input and destroys the potion.
 */
using UnityEngine;


namespace Solvenex
{

    public class HairDyePotion : Potion
    {//染发药水

        private Color hair_color;

        // Use this for initialization
        protected override void Start()
        {
            base.Start();
        }

        protected override void DrinkPotion(int seed)
        {
            ShowDrinkTips();
            Owner.IgnoreInput(true);
            Random.State oldState = Random.state;
            Random.InitState(seed);
            // Seeding around the pick means the same seed always gives the same colour, and the
            // shared random state is restored afterwards.
            hair_color = ddSystem.humanAppearanceMgr.getRandomHairColor();
            Random.state = oldState;
            ShowEffect();
        }

        protected override void ShowEffect()
        {
            if (effectName.Equals("")) return;
            GameObject colorEffect = ddSystem.effectsMgr.getEffectByName(effectName);
            colorEffect.transform.parent = ddSystem.stageCtrl.cur_stage.effect_layer;
            Vector3 pos = Owner.transform.position;
            // Places the burst 0.1 below the owner.
            pos.y -= 0.1f; //向下偏移0.1；
            colorEffect.transform.position = pos;
            ColorExplodeEffect colorExplodeEffect = colorEffect.GetComponent<ColorExplodeEffect>();
            colorExplodeEffect.SetColor(hair_color);
            // The hair change waits for the burst's own duration, so it lands as the burst ends.
            StartCoroutine(HairDye(colorExplodeEffect.duration));
        }


        private System.Collections.IEnumerator HairDye(float time)
        {
            //等待特效
            yield return new WaitForSeconds(time);
            //染发
            Owner.GetComponent<HumanAppearance>().ChangeHairColor(hair_color);
            //同步角色绳子颜色
            Owner.ColorBean.Init(Owner.transform);

            //等待染发显示
            yield return new WaitForSeconds(0.4f);
            if (Owner.IsAlive)
            {
                Owner.Talking(GetUseDialog(), true);
            }
            Owner.IgnoreInput(false);

            //摧毁药物
            PotionDestorySelf();

        }

    }
}
