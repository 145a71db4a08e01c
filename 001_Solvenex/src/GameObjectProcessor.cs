using UnityEngine;

namespace Solvenex
{
    /// <summary>
    /// Moves a whole object tree to another layer or sorting layer, for example a monster copied
    /// into a UI panel. A null material leaves the renderers' materials alone; a negative order
    /// leaves their sorting order alone.
    /// </summary>
    public static class GameObjectProcessor
    {
        public static void ChangeObjectSortingLayer(GameObject obj, string sorting_layer, Material material = null, int order = -1)
        {
            foreach (Renderer renderer in obj.GetComponentsInChildren<Renderer>(true))
            {
                renderer.sortingLayerName = sorting_layer;
                if (material != null)
                {
                    renderer.material = material;
                }
                if (order >= 0)
                {
                    renderer.sortingOrder = order;
                }
            }
        }

        /// <summary>
        /// Sets the layer of every object in the tree and the sorting layer, material and order of
        /// every renderer.
        /// </summary>
        public static void ChangeObjectLayer(GameObject obj, string layer, string sorting_layer, Material material = null, int order = -1)
        {
            SetLayer(obj, layer);
            ChangeObjectSortingLayer(obj, sorting_layer, material, order);
        }

        /// <summary>
        /// Like ChangeObjectLayer, but the order is added to each renderer's own order, so the parts
        /// keep their drawing order among themselves.
        /// </summary>
        public static void ChangeObjectLayerAddUp(GameObject obj, string layer, string sorting_layer, Material material, int add_order)
        {
            SetLayer(obj, layer);
            foreach (Renderer renderer in obj.GetComponentsInChildren<Renderer>(true))
            {
                renderer.sortingLayerName = sorting_layer;
                if (material != null)
                {
                    renderer.material = material;
                }
                renderer.sortingOrder += add_order;
            }
        }

        private static void SetLayer(GameObject obj, string layer)
        {
            int layer_index = LayerMask.NameToLayer(layer);
            foreach (Transform t in obj.GetComponentsInChildren<Transform>(true))
            {
                t.gameObject.layer = layer_index;
            }
        }
    }
}
