using UnityEngine;

public class ParticleAxisAdjuster : MonoBehaviour {
	
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {	
		// Only the first 256 live particles are read each frame.
		var ps = new ParticleSystem.Particle[256];
		var numParticlesAlive = particleSystem.GetParticles( ps );
		for( var i = 0; i < numParticlesAlive; i++ )
		{
        	// Every particle read this frame gets the up axis.
        	ps[i].axisOfRotation = Vector3.up;
		}
		particleSystem.SetParticles( ps, numParticlesAlive );
	}
}
