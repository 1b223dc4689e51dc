/*
 * Declares seven particle kinds; NONE is zero and the default value.
 */
using UnityEngine;

namespace Cyvanor
{
	public enum ParticleType
	{
		NONE,
		DROP,
		SMOKE,
		RAIN,
		FIRE,
		SPARK,
		FOG,
	}
}
