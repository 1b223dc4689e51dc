/*
 * Device effect kinds: none (0) or vibration (1).
 */
namespace Cyvanor
{

	public enum DeviceEffectType : int
	{
		NONE,
		
		VIBRATION	//バイブ
	}

}
