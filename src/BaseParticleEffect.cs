using UnityEngine;

/// <summary>
/// Base of the particle effects: one particle system in front of the images, one behind.
/// </summary>
abstract class BaseParticleEffect : MonoBehaviour
{
#region public variable
	/// <summary>
	/// Particles in front of the images
	/// </summary>
	public ParticleSystem FrontObject;
	
	/// <summary>
	/// Particles behind the images
	/// </summary>
	public ParticleSystem BackObject;
#endregion public variable
	
#region property
	/// <summary>
	/// Particle texture, on both systems
	/// </summary>
	public Texture ParticleTexture
	{
		set
		{
			FrontObject.renderer.material.mainTexture = value;
			BackObject.renderer.material.mainTexture = value;
		}
	}
	
	/// <summary>
	/// Start speed
	/// </summary>
	public float Speed
	{
		set
		{
			FrontObject.startSpeed = value;
			BackObject.startSpeed = value;
		}
	}
	
	/// <summary>
	/// Particles per second
	/// </summary>
	public float Volume
	{
		set
		{
			FrontObject.emissionRate = value;
			BackObject.emissionRate = value;
		}
	}
	
	/// <summary>
	/// Start size
	/// </summary>
	public float Size
	{
		set
		{
			FrontObject.startSize = value;
			BackObject.startSize = value;
		}
	}
#endregion property
	
	/// <summary>
	/// Shows the effect for its own particle type.
	/// </summary>
	/// <param name="t">Texture</param>
	/// <param name="act">Act Particle</param>
	/// <returns>true when shown</returns>
	public abstract bool On(Texture t, Cyvanor.ActParticles act);
	
	/// <summary>
	/// Shows the particles when the command is of the given type
	/// </summary>
	/// <param name="t">Texture</param>
	/// <param name="act">Act Particle</param>
	/// <param name="type">the effect's own particle type</param>
	/// <returns>true when shown</returns>
	protected bool On(Texture t, Cyvanor.ActParticles act, Cyvanor.ParticleType type)
	{
		// A missing texture or command also shuts the effect off, while a command of another type
		// leaves the current state untouched.
		if(t == null || act == null){
			Off();
			return false;
		}
		if(act.Type != type){
			return false;
		}
		
		ParticleTexture = t;
		Speed = act.Speed;
		Volume = act.Volume;
		Size = act.Size;
		
		// Any value other than FRONT shows the back layer, so exactly one of the two objects is
		// active.
		FrontObject.gameObject.SetActive(act.Far == Cyvanor.TinyFarType.FRONT);
		BackObject.gameObject.SetActive(act.Far != Cyvanor.TinyFarType.FRONT);
		return true;
	}
	
	/// <summary>
	/// off
	/// </summary>
	public void Off()
	{
		FrontObject.gameObject.SetActive(false);
		BackObject.gameObject.SetActive(false);
	}
}
