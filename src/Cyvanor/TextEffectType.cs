/*
 * Declares three text effect kinds, with NONE as the zero value.
 */
using UnityEngine;

namespace Cyvanor
{
	public enum TextEffectType
	{
		NONE,
		BIG,
		VIBRATION,
	}
}
