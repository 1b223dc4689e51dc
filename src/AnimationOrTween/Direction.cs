/*
 * Play direction with Reverse at -1, Toggle at 0 and Forward at 1.
 */
namespace AnimationOrTween
{
	public enum Direction
	{
		Reverse = -1,
		Toggle,
		Forward,
	}
}
