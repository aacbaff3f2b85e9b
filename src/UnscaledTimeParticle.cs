/// <summary>
/// http://stackoverflow.com/questions/23746959/scale-particles-with-time-timescale-in-unity3d
/// https://docs.unity3d.com/ScriptReference/ParticleSystem.Simulate.html
/// </summary>
using UnityEngine;

public class UnscaledTimeParticle : MonoBehaviour 
{
	private ParticleSystem particleSystem;    
 
    void Awake()
    {
        particleSystem = GetComponent<ParticleSystem>();
    }
 
    void OnEnable()
    {
        if (particleSystem == null)
            particleSystem = GetComponent<ParticleSystem>();
    }

    /// <summary>
    /// Steps the particles by real frame time, so they keep playing when Time.timeScale is 0 or
    /// changed.
    /// </summary>
    void Update()
    {
        // The stepping stops once the system and its children have no live particles; the
        // arguments include children and do not restart.
        if(particleSystem.IsAlive())
            particleSystem.Simulate(Time.unscaledDeltaTime, true, false);
    }
}
