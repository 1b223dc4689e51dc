/*
 * Declares eleven image effect kinds, with NONE as the zero value.
 */
using UnityEngine;

namespace Cyvanor
{
	public enum ImageEffectType
	{
		NONE,
		FLASH,
		SHUTTER_IN,
		SHUTTER_OUT,
		FADE_IN,
		FADE_OUT,
		DISSOLVE,
		TWIRL,
		NOISE,
		SEPIA,
		GRAY,
	}
}
