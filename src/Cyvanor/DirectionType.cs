/*
 * Declares three direction choices; DEFAULT is the zero, default value.
 */
using UnityEngine;

namespace Cyvanor
{
	public enum DirectionType
	{
		DEFAULT,
		HORIZONTAL,
		VERTICAL,
	}
}
