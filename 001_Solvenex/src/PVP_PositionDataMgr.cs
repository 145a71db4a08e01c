/*
 * Stores the roots of several position lists, each a Transform whose children mark spots, and
 * answers position queries from them. A root with no children stands for one position, its own
 * localPosition. Camera and born lookups take an index and fall back to the first child when it is
 * too large. Reborn and general lookups pick random children, and the reborn one tracks used spots
 * in usingPlayerPosition. The hero placement methods also turn the hero left when the marker's x
 * scale is negative.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Solvenex
{  
    public class PVP_PositionDataMgr : MonoBehaviour
    {
        public enum PVPPositionType
        {
            Treasure,
            Trap,
            Monster
        }

        [System.NonSerialized]
        public Transform cameraPositionList;
        [System.NonSerialized]
        public Transform playerRebornPositionList;
        [System.NonSerialized]
        public Transform treasurePositionList;
        [System.NonSerialized]
        public Transform trapPositionList;
        [System.NonSerialized]
        public Transform monsterPositionList;
        [System.NonSerialized]
        public Transform playerBornPositionList;

		/// <summary>
		/// Maps a reborn spot's local position to its child index; entries are added in
		/// SetPlayerRebornPosition, and nothing in this class removes them.
		/// </summary>
		public Dictionary<Vector3, int> usingPlayerPosition = new Dictionary<Vector3, int>();

		// Start is called before the first frame update
		void Start()
        {
			// Found among this object's own children; PVP_InitPara_Ctrl.InitPara can replace
			// cameraPositionList later.
			cameraPositionList = this.transform.Find("CameraPositionList");
            monsterPositionList = this.transform.Find("MonsterBornPositionList");
        }

        public Vector3 GetCameraPosition(int index)
        {
            // Example: with 3 children, index 5 returns child 0's position; with none, it returns
            // the root's own position.
            if (cameraPositionList.childCount == 0)
            {
                return cameraPositionList.localPosition;
            }
            else
            {
                if (index >= cameraPositionList.childCount)
                {
                    return cameraPositionList.GetChild(0).localPosition;
                }
                else
                {
                    return cameraPositionList.GetChild(index).localPosition;
                }
            }
        }

        public Vector3 SetPlayerRebornPosition(Hero h)
        {
            Transform t;
			if (playerRebornPositionList.childCount == 0)
			{
                t = playerRebornPositionList;
            }
			else
			{
				int int_position = Random.Range(0, playerRebornPositionList.childCount);
				// Once the number of recorded spots equals the child count, the random pick is
				// used without being recorded, so heroes can share spots from then on.
				if (playerRebornPositionList.childCount == usingPlayerPosition.Count)
				{
					//  如果用位置数相等，则不用加上判断重复进，因为按照逻辑用位置数只有一样时值才相等
					t = playerRebornPositionList.GetChild(int_position);
                }
				else
				{
					// Rerolls until it finds an index not yet recorded; the branch above ensures
					// at least one remains.
					while (usingPlayerPosition.ContainsValue(int_position))
                    {
                        int_position = Random.Range(0, playerRebornPositionList.childCount);
                    }
                    t = playerRebornPositionList.GetChild(int_position);
                    usingPlayerPosition.Add(t.localPosition, int_position);
                }
            }
			
            h.transform.localPosition = t.localPosition;
            // A mirrored marker (negative x scale) makes the hero face left; a positive one leaves
            // the hero's facing as it was.
            if (t.localScale.x < 0)
            {
                h.changeDir(-1);
            }

            return t.localPosition;
        }

        public void SetPlayerBornTransfrom(Hero h, int index)
        {
            Transform t;
            if (playerBornPositionList.childCount == 0)
            {
                t = playerBornPositionList;
            }
            else
            {
                if (index >= playerBornPositionList.childCount)
                {
                    t = playerBornPositionList.GetChild(0);
                }
                else
                {
                    t = playerBornPositionList.GetChild(index);
                }
            }
            h.transform.localPosition = t.localPosition;
            if (t.localScale.x < 0)
            {
                h.changeDir(-1);
            }
        }

        /// <summary>
        /// Returns null when the type has no list or no children, and all positions when count is
        /// larger than the child count. Otherwise it returns count distinct random positions; count
        /// equal to the count returns them all in shuffled order.
        /// </summary>
        public List<Vector3> GetPositonGeneral(int count, PVPPositionType posType)
		{
            Transform t = GetTransformByType(posType);
            
            List<Vector3> posList = new List<Vector3>();
            if (null == t || t.childCount == 0)
			{                
                return null;
            }
            else
			{
                if (count > t.childCount)
				{
                    for (int i = 0; i < t.childCount; ++i)
					{
                        posList.Add(t.GetChild(i).localPosition);
                    }
                    return posList;
				}

                // findIndex holds the indices already chosen. Here count is at most the child
                // count, so the reroll loop always finds an unused index. A count of zero or less
                // returns an empty list.
                List<int> findIndex = new List<int>();
                for (int i = 0; i < count; ++i)
				{
                    int index = Random.Range(0, t.childCount);
                    while (findIndex.Contains(index))
					{
                        index = Random.Range(0, t.childCount);
                    }

                    findIndex.Add(index);
                    posList.Add(t.GetChild(index).localPosition);
                }
            }

            return posList;
        }

        /// <summary>
        /// Unknown values log an error and return null, which GetPositonGeneral treats as having no
        /// positions.
        /// </summary>
        public Transform GetTransformByType(PVPPositionType posType)
		{
			switch (posType)
			{
                case PVPPositionType.Treasure:
                    return treasurePositionList;
                case PVPPositionType.Trap:
                    return trapPositionList;
                case PVPPositionType.Monster:
                    return monsterPositionList;
                default:
                    Debug.LogError("posType is wrong");
                    return null;
            }
        }

    }
}
