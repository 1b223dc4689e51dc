/*
 * Declares two switch kinds; DEFAULT is zero, END is one.
 */
using UnityEngine;

namespace Cyvanor
{
	public enum SwitchType
	{
		DEFAULT,
		END,
	}
}
