/*
 * Closure size kinds: none (0), block (1) or piece (2).
 */
namespace Cyvanor
{

	public enum ClosureSizeType : int
	{
		NONE,
		
		BLOCK,
		PIECE
	}

}
