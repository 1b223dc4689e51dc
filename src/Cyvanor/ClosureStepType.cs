/*
 * Closure step kinds: start and end (0), start (1) or end (2).
 */
namespace Cyvanor
{

	public enum ClosureStepType : int
	{
		START_END,
		
		START,
		END
	}
}
