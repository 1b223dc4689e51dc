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
		// A missing texture or command also shuts the effect off, while a non-spark command below
		// leaves the current state untouched.
		if(t == null || act == null){
			Off();
			return false;
		}
		if(act.Type != Cyvanor.ParticleType.SPARK){
			return false;
		}
		
		ParticleTexture = t;
		Speed = act.Speed;
		Volume = act.Volume;
		Size = act.Size;
		
		// Any value other than FRONT shows the back layer, so exactly one of the two objects is
		// active.
		if(act.Far == Cyvanor.TinyFarType.FRONT){
			FrontObject.gameObject.SetActive(true);
			BackObject.gameObject.SetActive(false);
		}else{
			FrontObject.gameObject.SetActive(false);
			BackObject.gameObject.SetActive(true);
		}
		
		return true;
	}
}
