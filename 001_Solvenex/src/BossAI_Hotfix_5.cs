/*
 * Defines a boss AI type with an empty body, so it behaves exactly as the inherited
 * BossAI_Hotfix_Base code does.
 */
using Erosion;
using Erosion.Serialization;
using Erosion.Tasks;
using Erosion.UI;

using Photon.Pun;
using Photon.Realtime;

using Steamworks;

using ToolBox;
using ToolBox.Serialization;

using UnityEngine;

using PhotonCustom;

using HalfFamished;
using HalfFamished.UI;

using Solvenex.Secret;

namespace Solvenex
{
    public class BossAI_Hotfix_5 : BossAI_Hotfix_Base
    {

    }

}
