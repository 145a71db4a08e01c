using System.Collections.Generic;
using System.Linq;
using Solvenex;
using TMPro;
using UnityEngine;

namespace GameHost
{
    public static partial class Host
    {
        /// <summary>The appearance lists HumanAppearanceDataMgr reads.</summary>
        private static void Appearances(HumanAppearanceDataMgr appearances)
        {
            List<Sprite> Blank(int n) => Enumerable.Range(0, n).Select(_ => new Sprite()).ToList();
            List<SkinColorSprite> Skins() => new[] { SkinColor.Yellow, SkinColor.White, SkinColor.Brown }
                .Select(c => new SkinColorSprite { color = c, head = new Sprite(), body = new Sprite(), hand = new Sprite() }).ToList();
            appearances.hair_color = new List<Color> { Color.grey, Color.yellow, Color.red, new Color(0.3f, 0.2f, 0.1f) };
            (appearances.man_haircuts, appearances.man_eyes, appearances.man_faceFeature) = (Blank(3), Blank(3), Blank(3));
            (appearances.woman_haircuts, appearances.woman_eyes, appearances.woman_faceFeature) = (Blank(3), Blank(3), Blank(3));
            (appearances.man_skin_sprites, appearances.woman_skin_sprites) = (Skins(), Skins());
            appearances.npc_helmets = new List<NpcHelmet> { new NpcHelmet { helmet = new Sprite(), helmet_color = Color.grey, hair = new Sprite() } };
            appearances.npc_clothes = new List<NpcCloth> { new NpcCloth { cloth = new Sprite(), cloth_color = Color.grey } };
        }

        /// <summary>
        /// The local co-op screen UIMgr.Awake finds under the title's root, hidden until Show: start and back, and four
        /// seats, each with its name, join and change-face tips, and a place for the avatar its join makes.
        /// </summary>
        private static void LocalCoopUi(GameObject root)
        {
            GameObject panel = Node(root, "LocalCoopUI", typeof(LocalCoopUI));
            var coop = panel.GetComponent<LocalCoopUI>();
            coop.menu_list = Entries(Node(panel, "menu"), 2);
            GameObject avatar = Avatar(), seats = Node(panel, "players");
            coop.player_list = Enumerable.Range(0, 4).Select(i =>
            {
                GameObject seat = Node(seats, "player" + i);
                Node(seat, "name", typeof(TextMeshProUGUI));
                Transform Tips(string name) => Node(Node(seat, name), "tips_3", typeof(TextMeshProUGUI)).transform.parent;
                var show = seat.AddComponent<UI_ShowJoinedPlayer>();
                (show.player_parent, show.join_tips, show.change_face_tips) = (Node(seat, "player_parent").transform, Tips("join_tips"), Tips("change_face_tips"));
                show.UI_character_prefab = avatar;
                return show;
            }).ToList();
            panel.SetActive(false);
        }

        /// <summary>The avatar a seat shows: a character whose look HumanAppearance draws from the appearance lists.</summary>
        private static GameObject Avatar()
        {
            GameObject avatar = Prefab("Boot/UI_Character", typeof(Animator)), noumenon = Node(avatar, "noumenon");
            GameObject head = Node(Node(noumenon, "body", typeof(SpriteRenderer)), "head", typeof(SpriteRenderer));
            foreach (string part in new[] { "eyes", "faceFeature", "hair" }) Node(head, part, typeof(SpriteRenderer));
            foreach (string hand in new[] { "Lhand", "Rhand" }) Node(noumenon, hand, typeof(SpriteRenderer));
            avatar.AddComponent<HumanAppearance>();
            return avatar;
        }
    }
}
