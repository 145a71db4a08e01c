using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

namespace Solvenex
{
    /// <summary>
    /// Draws a team-coloured outline around a creature's sprites (PVP, summons, transformed
    /// heroes). Every sprite under the object is moved to the "Outline" layer and its material gets
    /// the team's outline colour; the original layer and material are kept in OutLineSpriteData
    /// and put back, without outline colour, when the outline is removed. OutlineColorType follows
    /// Creature.TeamType, which callers cast to it.
    /// </summary>
    public class Outline : MonoBehaviour
    {
        public enum OutlineColorType { Team_1, Team_2, Team_3, Team_4, Enemy }

        private static readonly Color[] teamColors =
        {
            new Color(0.9f, 0.2f, 0.2f), new Color(0.2f, 0.5f, 1f), new Color(0.3f, 0.9f, 0.3f), new Color(1f, 0.85f, 0.2f), new Color(0.6f, 0.2f, 0.8f)
        };

        public OutlineColorType color;
        public PhotonView owner_photonview;
        public bool isCharacter;

        private readonly List<OutLineSpriteData> spriteDataList = new List<OutLineSpriteData>();

        void Start()
        {
            UpdateOutLineData();
        }

        /// <summary>
        /// Puts the old sprites back and outlines the current ones again, e.g. after a weapon
        /// change replaced some of them.
        /// </summary>
        public void UpdateOutLineData()
        {
            Restore();
            int outline_layer = LayerMask.NameToLayer("Outline");
            foreach (SpriteRenderer r in GetComponentsInChildren<SpriteRenderer>(true))
            {
                spriteDataList.Add(new OutLineSpriteData
                {
                    originalLayer = r.gameObject.layer,
                    originalMaterial = r.material,
                    renderer = r,
                    gameObject = r.gameObject
                });
                if (outline_layer >= 0)
                {
                    r.gameObject.layer = outline_layer;
                }
                r.material.SetColor("_OutlineColor", teamColors[(int)color]);
            }
        }

        /// <summary>
        /// Once its owner is gone the outline removes itself.
        /// </summary>
        void Update()
        {
            if (owner_photonview == null && isCharacter)
            {
                Destroy(this);
            }
        }

        void OnDestroy()
        {
            Restore();
        }

        private void Restore()
        {
            foreach (OutLineSpriteData data in spriteDataList)
            {
                if (data.renderer != null)
                {
                    data.gameObject.layer = data.originalLayer;
                    data.originalMaterial.SetColor("_OutlineColor", Color.clear);
                    data.renderer.material = data.originalMaterial;
                }
            }
            spriteDataList.Clear();
        }
    }
}
