using UnityEngine;

class TwirlEffectInstance : MonoBehaviour
{
	/// <summary>
	/// this entity
	/// </summary>
	static TwirlEffectInstance _Instance;
	
#region public variable
	/// <summary>
	/// Effect object
	/// </summary>
	public TwirlEffect Effect;
#endregion public variable
	
#region property
	/// <summary>
	/// Angle
	/// </summary>
	public float Angle
	{
		// Write-only; there is no getter, and it needs Effect assigned.
		set
		{
			Effect.angle = value;
		}
	}
#endregion property
	
	/// <summary>
	/// singleton
	/// </summary>
	/// <returns>instance</returns>
	public static TwirlEffectInstance Singleton()
	{
		// The scene lookup runs only while no instance is cached, so later calls reuse it.
		if(_Instance == null){
			_Instance = GameObject.FindObjectOfType(typeof(TwirlEffectInstance)) as TwirlEffectInstance;
		}
		return _Instance;
	}
	
	/// <summary>
	/// start
	/// </summary>
	public void Start()
	{
		// Keeps the twirl disabled from the first frame until On is called.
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
