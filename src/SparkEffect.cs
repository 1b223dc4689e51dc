using UnityEngine;

/// <summary>
/// 火花エフェクト
/// </summary>
class SparkEffect : BaseParticleEffect
{
	/// <summary>
	/// entity
	/// </summary>
	static SparkEffect _Instance;
	
	/// <summary>
	/// Singleton
	/// </summary>
	/// <returns>instance</returns>
	public static SparkEffect Singleton()
	{
		if(_Instance == null){
			_Instance = GameObject.FindObjectOfType(typeof(SparkEffect)) as SparkEffect;
		}
		return _Instance;
	}
	
	/// <summary>
	/// Starts hidden until a spark command arrives.
	/// </summary>
	public void Start()
	{
		Singleton();
		Off();
	}
	
	/// <summary>
	/// 火花オン
	/// </summary>
	/// <param name="t">Texture</param>
	/// <param name="act">Act Particle</param>
	public override bool On(Texture t, Cyvanor.ActParticles act)
	{
		return On(t, act, Cyvanor.ParticleType.SPARK);
	}
}
