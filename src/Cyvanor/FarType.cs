/*
 * Declares ten numbered values from BACKGROUND (zero) through TEMPORARY, in order.
 */
using UnityEngine;

namespace Cyvanor
{
	public enum FarType
	{
		BACKGROUND,
		FAR_BACK,
		BACK,
		BASE_R,
		BASE_C,
		BASE_L,
		FRONT,
		NEAR_FRONT,
		PARTICLES,
		TEMPORARY,
	}
}
