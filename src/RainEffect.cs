using UnityEngine;

/// <summary>
/// 雨エフェクト
/// </summary>
class RainEffect : BaseParticleEffect
{
	/// <summary>
	/// entity
	/// </summary>
	static RainEffect _Instance;
	
	/// <summary>
	/// Singleton
	/// </summary>
	/// <returns>instance</returns>
	public static RainEffect Singleton()
	{
		if(_Instance == null){
			_Instance = GameObject.FindObjectOfType(typeof(RainEffect)) as RainEffect;
		}
		return _Instance;
	}
	
	/// <summary>
	/// Starts hidden until a rain command arrives.
	/// </summary>
	public void Start()
	{
		Singleton();
		Off();
	}
	
	/// <summary>
	/// 雨オン
	/// </summary>
	/// <param name="t">Texture</param>
	/// <param name="act">Act Particle</param>
	public override bool On(Texture t, Cyvanor.ActParticles act)
	{
		return On(t, act, Cyvanor.ParticleType.RAIN);
	}
}
