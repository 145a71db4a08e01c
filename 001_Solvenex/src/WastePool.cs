using UnityEngine;

namespace Solvenex
{
	/// <summary>
	/// Empty component with no behaviour of its own.
	/// </summary>
	public class WastePool : MonoBehaviour {
		
		// Use this for initialization
		void Start () {
			
		}
	}
}
