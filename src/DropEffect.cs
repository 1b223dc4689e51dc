using UnityEngine;

/// <summary>
/// 水滴エフェクト
/// </summary>
class DropEffect : BaseParticleEffect
{
	/// <summary>
	/// entity
	/// </summary>
	static DropEffect _Instance;
	
	/// <summary>
	/// Singleton
	/// </summary>
	/// <returns>instance</returns>
	public static DropEffect Singleton()
	{
		if(_Instance == null){
			_Instance = GameObject.FindObjectOfType(typeof(DropEffect)) as DropEffect;
		}
		return _Instance;
	}
	
	/// <summary>
	/// Starts hidden until a drop command arrives.
	/// </summary>
	public void Start()
	{
		Singleton();
		Off();
	}
	
	/// <summary>
	/// 水滴オン
	/// </summary>
	/// <param name="t">Texture</param>
	/// <param name="drop">Act Particle</param>
	public override bool On(Texture t, Cyvanor.ActParticles drop)
	{
		return On(t, drop, Cyvanor.ParticleType.DROP);
	}
}
