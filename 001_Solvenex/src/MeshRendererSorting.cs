/*
 * Copies the inspector-set sorting layer name and order onto this object's MeshRenderer once, at
 * Start.
 */
using UnityEngine;

namespace Solvenex
{
    public class MeshRendererSorting : MonoBehaviour
    {
        public string sorting_layer;
        public int sorting_order;

        void Start()
        {
            MeshRenderer mesh = GetComponent<MeshRenderer>();
            mesh.sortingLayerName = sorting_layer;
            mesh.sortingOrder = sorting_order;
        }
    }
}
