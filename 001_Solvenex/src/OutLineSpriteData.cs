/*
 * Groups a layer number, a material, a renderer and a GameObject in one value-type struct.
 */
using UnityEngine;

namespace Solvenex
{
public struct OutLineSpriteData{
    public int originalLayer;
    public Material originalMaterial;
    public Renderer renderer;
    public GameObject gameObject;
}
}
