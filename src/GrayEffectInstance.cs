using UnityEngine;

class GrayEffectInstance : MonoBehaviour
{
	/// <summary>
	/// this entity
	/// </summary>
	static GrayEffectInstance _Instance;
	
#region public variable
	/// <summary>
	/// Effect object
	/// </summary>
	public GrayscaleEffect Effect;
#endregion public variable
	
	/// <summary>
	/// singleton
	/// </summary>
	/// <returns>instance</returns>
	public static GrayEffectInstance Singleton()
	{
		if(_Instance == null){
			_Instance = GameObject.FindObjectOfType(typeof(GrayEffectInstance)) as GrayEffectInstance;
		}
		return _Instance;
	}
	
	/// <summary>
	/// start
	/// </summary>
	public void Start()
	{
		// No gray until On is called.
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
