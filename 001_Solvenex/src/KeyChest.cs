/*
 * A chest subtype that adds no behavior of its own.
 */
using UnityEngine;

namespace Solvenex
{
	public class KeyChest : Chest
	{

	}
}
