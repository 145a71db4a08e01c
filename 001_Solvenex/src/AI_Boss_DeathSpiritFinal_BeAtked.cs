/*
 * Mirrors the boss main body's health onto a separate hittable part: the owner subtracts the drop
 * in this part's Monster health from the boss's Monster, then resets this part's health to the
 * boss's value, so both show the same number. Update waits until the boss AI has started and both
 * photon views are active. Once the boss has died it only turns off the noumenon box collider.
 * When bodyCollide_show is assigned, the noumenon collider copies its position and its box's size
 * and offset every frame. The last-frame health goes through the state-save interface, which is
 * registered only while the component is enabled.
 */
using DrareRix;
using ND;
using UnityEngine;
namespace Solvenex
{
public class AI_Boss_DeathSpiritFinal_BeAtked : MonoBehaviour, IStateSaveable
{
    public AI_Boss_DeathSpiritFinal_MainBody bossMain;
    private Monster monster;
    /// <summary>
    /// Health this part had after the previous sync; the damage dealt this frame is the drop from
    /// this value.
    /// </summary>
    private int HP_lastFrame;
    private Monster boss_monster;
    public Transform bodyCollide_show;
    private BoxCollider2D bodyCollide_show_box;
    private Transform m_noumenon;
    private BoxCollider2D m_noumenon_box;

    private void OnEnable()
    {
        
        LudeoManager.Instance?.RegisterStateSaveable(this);
    }

    private void OnDisable()
    {
        LudeoManager.Instance?.DeregisterStateSaveable(this);
    }

    void Start()
    {
        monster = GetComponent<Monster>();
        boss_monster = bossMain.GetComponent<Monster>();
        if(bodyCollide_show != null)
        {
            bodyCollide_show_box = bodyCollide_show.GetComponent<BoxCollider2D>();
        }
        // Start needs a child named "noumenon" with a BoxCollider2D; without it the next line
        // throws a NullReferenceException.
        m_noumenon = transform.Find("noumenon");
        m_noumenon_box = m_noumenon.GetComponent<BoxCollider2D>();
    }

    // Update is called once per frame
    void Update()
    {
        if(!bossMain.isStartAI)
        {
            return;
        }
        if(bossMain.isBossDied)
        {
            if(m_noumenon_box.enabled)
            {
                m_noumenon_box.enabled = false;
            }
            return;
        }
		if(!bossMain.photonView.isActived)
		{
			return;
		}
		if(!monster.photonView.isActived)
		{
			return;
		}
        // Zero marks the first active frame: copy the boss's max and current health here and start
        // tracking from current, skipping damage for this frame. A saved zero restarts this sync.
        if(HP_lastFrame == 0)
        {
            monster.propertiesInspector.maxHp = boss_monster.propertiesInspector.maxHp;
            monster.propertiesInspector.CurrentHp = boss_monster.propertiesInspector.CurrentHp;
            HP_lastFrame = monster.propertiesInspector.CurrentHp;
            return;
        }
        // Only the owner moves damage to the boss; other clients only copy the collider shape
        // below.
        if(monster.IsOwner)
        {
            if(HP_lastFrame > monster.propertiesInspector.CurrentHp)
            {
                // Example: HP_lastFrame 500 and CurrentHp 460 take 40 from the boss. A rise in
                // this part's health is not passed on, because the next line overwrites it with
                // the boss's value.
                boss_monster.propertiesInspector.CurrentHp -= HP_lastFrame - monster.propertiesInspector.CurrentHp;
            }
            monster.propertiesInspector.CurrentHp = boss_monster.propertiesInspector.CurrentHp;
            HP_lastFrame = monster.propertiesInspector.CurrentHp;
        }
        // Runs for owner and non-owner alike, so the hittable box follows the shown body on every
        // client.
        if(bodyCollide_show != null)
        {
            m_noumenon.transform.position = bodyCollide_show.transform.position;
            m_noumenon_box.size = bodyCollide_show_box.size;
            m_noumenon_box.offset = bodyCollide_show_box.offset;
        }
    }

    public void SetSaveState(TorritroStateObject saveDict)
    {
        saveDict.SetAttribute("HP_lastFrame", this.HP_lastFrame);
        saveDict.SetAttribute("path", Utility.ParseToLudeoNull(Utility.GetGameObjectPath(GetRootObject(), true, false)));
        saveDict.SetAttribute("key", Utility.ParseToLudeoNull(GetKey()));
    }

    public void PreRestoreState(TorritroStateObjectRestore saveDict)
    {
    }

    public void RestoreState(TorritroStateObjectRestore saveDict)
    {
        saveDict.TryGetAttribute("HP_lastFrame", out this.HP_lastFrame);
    }

    public GameObject GetRootObject()
    {
        return this.gameObject;
    }
    public string GetKey()
    {
        return Utility.GetGameObjectPath(this.gameObject, true, true);
    }
}
}
