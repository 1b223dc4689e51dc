using UnityEngine;

class SepiaEffectInstance : MonoBehaviour
{
	/// <summary>
	/// this entity
	/// </summary>
	static SepiaEffectInstance _Instance;
	
#region public variable
	/// <summary>
	/// Effect object
	/// </summary>
	public SepiaToneEffect Effect;
#endregion public variable
	
	/// <summary>
	/// singleton
	/// </summary>
	/// <returns>instance</returns>
	public static SepiaEffectInstance Singleton()
	{
		if(_Instance == null){
			_Instance = GameObject.FindObjectOfType(typeof(SepiaEffectInstance)) as SepiaEffectInstance;
		}
		return _Instance;
	}
	
	/// <summary>
	/// start
	/// </summary>
	public void Start()
	{
		// No sepia until On is called.
		Off();
	}
	
	/// <summary>
	/// on
	/// </summary>
	public void On()
	{
		Effect.enabled = true;
	}
	
	/// <summary>
	/// off
	/// </summary>
	public void Off()
	{
		Effect.enabled = false;
	}
}
