/*
 * Declares two values: BACK is zero and FRONT is one.
 */
using UnityEngine;

namespace Cyvanor
{
	public enum TinyFarType
	{
		BACK,
		FRONT,
	}
}
