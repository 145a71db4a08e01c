/*
 * Holds a system reference and a setup flag, and has no methods.
 */
using UnityEngine;

namespace Solvenex
{
public class GameStartStage : MonoBehaviour
{
	private DDSystem ddSystem;

	private bool isSetupStage;
}
}
