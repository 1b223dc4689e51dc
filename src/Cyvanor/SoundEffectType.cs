/*
 * Declares three sound effect kinds: NONE (zero), FADE_IN and FADE_OUT.
 */
using UnityEngine;

namespace Cyvanor
{
	public enum SoundEffectType
	{
		NONE,
		FADE_IN,
		FADE_OUT,
	}
}
