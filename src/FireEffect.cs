using UnityEngine;

/// <summary>
/// 炎エフェクト
/// </summary>
class FireEffect : BaseParticleEffect
{
	/// <summary>
	/// entity
	/// </summary>
	static FireEffect _Instance;
	
	/// <summary>
	/// Singleton
	/// </summary>
	/// <returns>instance</returns>
	public static FireEffect Singleton()
	{
		if(_Instance == null){
			_Instance = GameObject.FindObjectOfType(typeof(FireEffect)) as FireEffect;
		}
		return _Instance;
	}
	
	/// <summary>
	/// Starts hidden until a fire command arrives.
	/// </summary>
	public void Start()
	{
		Singleton();
		Off();
	}
	
	/// <summary>
	/// 炎オン
	/// </summary>
	/// <param name="t">Texture</param>
	/// <param name="act">Act Particle</param>
	public override bool On(Texture t, Cyvanor.ActParticles act)
	{
		return On(t, act, Cyvanor.ParticleType.FIRE);
	}
}
