using UnityEngine;
using UnityEngine.UI;
namespace Solvenex
{
    public class TestObject : MonoBehaviour
    {
        public Material material;
        // Start is called before the first frame update
        void Start()
        {
        
        }


        public void ChangeSpriteSortingLayer()
        {
            // Moves this object to the UI sorting layer; the -1 is passed as is.
            GameObjectProcessor.ChangeObjectSortingLayer(this.gameObject, "UI", material, -1);
        }
    }
}
