/*
 * Nine anchor positions numbered 0 to 8, from MORE_RIGHT through MORE_BOTTOM.
 */
namespace Cyvanor
{

	public enum AnchorType : int
	{
		MORE_RIGHT,
		RIGHT,
		LEFT,
		MORE_LEFT,
		CENTER,
		MORE_TOP,
		TOP,
		BOTTOM,
		MORE_BOTTOM
	}

}
