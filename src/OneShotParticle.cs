/*
 * Destroys this object after its child particle system's duration elapses.
 */
using UnityEngine;

public class OneShotParticle : MonoBehaviour {

	void Awake() {
		ParticleSystem system = GetComponentInChildren<ParticleSystem> ();
		Destroy (gameObject, system.main.duration);
	}

}
