/*
 * Sets the sorting layers of the sprite renderers under a chosen target. It walks the target's
 * hierarchy depth-first. Renderers on objects named "shadow" go to "Background" and all others go
 * to "Entity". A separate entry passes the target, layer name, material and sorting order to
 * GameObjectProcessor.
 */
using UnityEngine;
using Solvenex;

public class TestSetEntityLayer : MonoBehaviour
{

    public GameObject target;
    public string layer_name;
    public int sorting_order;
    public Material material;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void setEntityLayerForTarget()
    {
        setEntityLayer(target.transform);
    }

    void setEntityLayer(Transform t)
    {
        SpriteRenderer sr = t.GetComponent<SpriteRenderer>();
        if (sr != null)
        {
            // The name must equal "shadow" exactly; other names, such as "Shadow", go to Entity.
            if (t.name.Equals("shadow"))
            {
                sr.sortingLayerName = "Background";
            }
            else
            {
                sr.sortingLayerName = "Entity";
            }
        }
        if (t.childCount == 0)
        {
            return;
        }
        for (int i = 0; i < t.childCount; i++)
        {
            Transform trans = t.GetChild(i);
            // Recursion covers every descendant, not only direct children.
            setEntityLayer(trans);
        }
    }

    public void setGameObjectLayerForTarget()
    {
        // layer_name is passed for both layer arguments.
        GameObjectProcessor.ChangeObjectLayerAddUp(target, layer_name, layer_name, material, sorting_order);
    }
}
