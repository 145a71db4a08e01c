/*
 * Inspector-set prefab names, stored as strings rather than object references, for characters,
 * monsters and teammates, so the prefabs can be looked up by name.
 */
using System.Net.NetworkInformation;
using UnityEngine;
namespace Solvenex
{
  public class PrefabsInNetwork : MonoBehaviour
  {
    public string character_prefab_name;
    public string character_cocoon_prefab_name;
    public string character_dog_prefab_name;
    public string character_frog_prefab_name;
    public string character_werewolf_prefab_name;
    public string character_demon_prefab_name;
    public string character_nightmareShadow_prefab_name;
    public string character_yoyo_prefab_name;
    public string monster_dog_prefab_name;
    public string monster_frog_prefab_name;
    public string teammate_dog_prefab_name;
    public string teammate_frog_prefab_name;
    public string teammate_werewolf_prefab_name;
  }
}
