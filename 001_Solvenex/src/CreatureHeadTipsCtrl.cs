/*
 * Keeps a head-tip display facing the same way as its creature by mirroring its x scale each
 * frame.
 */
using UnityEngine;

namespace Solvenex
{
    public class CreatureHeadTipsCtrl : MonoBehaviour
    {
        private Creature c;

        void Start()
        {
            c = this.transform.parent.parent.GetComponent<Creature>();
        }

        void LateUpdate()
        {
            Vector3 s = this.transform.localScale;
            // Taking Abs(s.x) means the sign comes from getDir() alone. The z scale is forced to
            // 0.
            this.transform.localScale = new Vector3(c.getDir() * Mathf.Abs(s.x), s.y, 0);
        }
    }
}
