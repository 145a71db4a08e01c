/*
 * Controls a boss NPC that starts invisible and is faded in or out by coroutines that walk its
 * whole sprite hierarchy. Start records the NPC as a killed boss. beginSummon and BeginHideMonster
 * each cue the camera, play the portal sound and run a 4 s alpha ramp, and the summon also
 * switches background music after 2 s. BornBall spawns one energy ball per hero, aimed at that
 * hero.
 */
using System.Collections;
using UnityEngine;
using Photon.Pun;
using Photon.Realtime;

namespace Solvenex
{
  public class ChapterFinal_DeathNpc : Npc
  {
    public GameObject energy_ball;
    
    protected override void Start()
    {
      base.Start();
      // Alpha 0 on every sprite in the hierarchy keeps the NPC hidden until beginSummon fades it
      // in.
      setMonsterAlpha(transform, 0);
			ddSystem.manualDataMgr.AddKilledBoss (gameObject.name);
    }

    private IEnumerator SummonTimer()
    {
      float timer = 0f;
      while (timer < 4.0f)
      {
        // Alpha is timer / 1.5, so 0.75 s gives 0.5 and 1.5 s gives 1; the loop keeps going to 4
        // s, writing values above 1.
        setMonsterAlpha(transform, timer / 1.5f);
        timer += Time.deltaTime;
        yield return new WaitForFixedUpdate();
      }
    }
    public void beginSummon()
    {
			Camera.main.GetComponent<Chapter0_Camera> ().SummonMonster ();
			GameObject.Find("system").GetComponent<DDSystem> ().audioMgr.playSoundEffect ("portal_summon", false, false, true);
      StartCoroutine(SummonTimer());
      StartCoroutine(playTerribleHappenSound());
    }
    IEnumerator playTerribleHappenSound()
    {
      yield return new WaitForSeconds(2);
      DDSystem dd = GameObject.Find("system").GetComponent<DDSystem>();
      dd.audioMgr.playBkgMusic("terrible_happen");
    }
    /// <summary>
    /// Recurses depth first over all descendants; objects without a SpriteRenderer are skipped, but
    /// their children are still set.
    /// </summary>
    private void setMonsterAlpha(Transform t, float alpha)
    {
      SpriteRenderer sr = t.GetComponent<SpriteRenderer>();
      if (sr != null)
      {
        Color color = sr.color;
        color.a = alpha;
        sr.color = color;
      }
      
      for (var i = 0; i < t.childCount; i++)
      {
        setMonsterAlpha(t.GetChild(i),alpha);
      }
    }

    


		/// <summary>
		/// Each ball is placed at the damageObject child's position, parented under the current
		/// stage's other layer, and given one hero's NetId through MsgSetupAttackTarget;
		/// RequireReceiver makes Unity log an error if nothing on the ball handles that message.
		/// </summary>
		[OPS.Obfuscator.Attribute.DoNotRenameAttribute]
		void BornBall(){
			Vector3 TriggerBorn = entity.NoumenonTransform.Find ("damageObject").position;

			for (var i = 0; i < ddSystem.heros.Count; i++)
      {
        GameObject ball = Instantiate (energy_ball) as GameObject;
				ball.transform.name=ball.transform.name.Replace ("(Clone)", "");

				ball.BroadcastMessage("MsgSetupAttackTarget", ddSystem.heros[i].NetId, SendMessageOptions.RequireReceiver); // void MsgSetupAttackTarget(int targetNetId)

				ball.transform.parent = ddSystem.stageCtrl.cur_stage.other_layer;

				ball.transform.position = TriggerBorn;
        
      }
		}
    public void BeginHideMonster()
    {
      Camera.main.GetComponent<Chapter0_Camera>().HideMonster();
      GameObject.Find("system").GetComponent<DDSystem>().audioMgr.playSoundEffect("portal_summon", false, false, true);
      StartCoroutine(HideMonsterTimer());
    }

    private IEnumerator HideMonsterTimer()
    {
      float timer = 4f;
      while (timer >= 0f)
      {
        // Counting down from 4, alpha stays at or above 1 until 1.5 s remain and then falls toward
        // 0.
        setMonsterAlpha(transform, timer / 1.5f);
        timer -=  Time.deltaTime;
        yield return new WaitForFixedUpdate();
      }
    }
  }
}
