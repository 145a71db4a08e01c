/*
 * An empty subclass of FlyingObj_Hotfix_Base that inherits all of its behaviour.
 */
using UnityEngine;
using UnityEngine.Analytics;

namespace Solvenex
{
	public class FlyingObj_Hotfix_8 : FlyingObj_Hotfix_Base {}
}
