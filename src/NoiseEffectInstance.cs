using UnityEngine;

class NoiseEffectInstance : MonoBehaviour
{
	/// <summary>
	/// this entity
	/// </summary>
	static NoiseEffectInstance _Instance;
	
#region public variable
	/// <summary>
	/// Effect object
	/// </summary>
	public NoiseEffect Effect;
#endregion public variable
	
	/// <summary>
	/// singleton
	/// </summary>
	/// <returns>instance</returns>
	public static NoiseEffectInstance Singleton()
	{
		if(_Instance == null){
			_Instance = GameObject.FindObjectOfType(typeof(NoiseEffectInstance)) as NoiseEffectInstance;
		}
		return _Instance;
	}
	
	/// <summary>
	/// start
	/// </summary>
	public void Start()
	{
		// No noise until On is called.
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
