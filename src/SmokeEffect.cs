using UnityEngine;

/// <summary>
/// 煙エフェクト
/// </summary>
class SmokeEffect : BaseParticleEffect
{
	/// <summary>
	/// entity
	/// </summary>
	static SmokeEffect _Instance;
	
	/// <summary>
	/// Singleton
	/// </summary>
	/// <returns>instance</returns>
	public static SmokeEffect Singleton()
	{
		if(_Instance == null){
			_Instance = GameObject.FindObjectOfType(typeof(SmokeEffect)) as SmokeEffect;
		}
		return _Instance;
	}
	
	/// <summary>
	/// Starts hidden until a smoke command arrives.
	/// </summary>
	public void Start()
	{
		Singleton();
		Off();
	}
	
	/// <summary>
	/// 煙オン
	/// </summary>
	/// <param name="t">Texture</param>
	/// <param name="act">Act Particle</param>
	public override bool On(Texture t, Cyvanor.ActParticles act)
	{
		return On(t, act, Cyvanor.ParticleType.SMOKE);
	}
}
