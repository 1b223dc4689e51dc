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
	/// <param name="drop">Act Particle</param>
	public override bool On(Texture t, Cyvanor.ActParticles drop)
	{
		// A missing texture or command also shuts the effect off, while a non-fire command below
		// leaves the current state untouched.
		if(t == null || drop == null){
			Off();
			return false;
		}
		if(drop.Type != Cyvanor.ParticleType.FIRE){
			return false;
		}
		
		ParticleTexture = t;
		Speed = drop.Speed;
		Volume = drop.Volume;
		Size = drop.Size;
		
		// Any value other than FRONT shows the back layer, so exactly one of the two objects is
		// active.
		if(drop.Far == Cyvanor.TinyFarType.FRONT){
			FrontObject.gameObject.SetActive(true);
			BackObject.gameObject.SetActive(false);
		}else{
			FrontObject.gameObject.SetActive(false);
			BackObject.gameObject.SetActive(true);
		}
		
		return true;
	}
}
