/*
 * Copies the public color into the TextMesh whenever they differ. Start first seeds color from the
 * mesh, replacing any inspector value.
 */
using UnityEngine;
namespace Solvenex
{
    public class TextMeshCtrl : MonoBehaviour
    {
        public Color color;
        TextMesh textMesh;
        void Start()
        {
            textMesh = GetComponent<TextMesh>();
            color = textMesh.color;
        }

        void Update()
        {
            if(textMesh.color != color)
            {
                textMesh.color = color;
            }
        }
    }
}
