/*
 * On Start, adds a SortingObj component to this object and configures it when sorting is wanted;
 * DestorySelf removes the whole object.
 */
using UnityEngine;
using OPS.Obfuscator.Attribute;
using ND;

namespace Solvenex
{
	public class EntityWithoutBolt : MonoBehaviour {

        public bool isNeedSorting = true;
        public bool isSortingComplex = false;
        public GameObject sortingObject;
		// Use this for initialization
		void Start () {
            // sortingObject defaults to this object, so the assignment below runs only when a
            // different object was set in the Inspector.
            if (null == sortingObject)
            {
                sortingObject = gameObject;
            }

            // An existing SortingObj is left as it is; isSortingComplex and sortingObject are
            // applied only to one added here.
            if (isNeedSorting && gameObject.GetComponent<SortingObj>() == null)
            {
                gameObject.AddComponent<SortingObj>();
                if (isSortingComplex)
                {
                    gameObject.GetComponent<SortingObj>().isSortingComplex = true;
                }
                if (sortingObject != null && sortingObject != gameObject)
                {
                    GetComponent<SortingObj>().sortingObject = sortingObject;
                }
            }
		
		}

        [OPS.Obfuscator.Attribute.DoNotRenameAttribute]
        public void DestorySelf()
        {
            // Destroys the whole GameObject, not just this component.
            GameObject.Destroy(gameObject);
        }
    }
}
