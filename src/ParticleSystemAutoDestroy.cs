/*
 * Destroys a particle effect object after twice its main start lifetime. When smoke is set, it
 * also spawns a separate smoke system at the first live particle's position, 0.1 s before that
 * lifetime ends.
 */
using UnityEngine;

public class ParticleSystemAutoDestroy : MonoBehaviour
{
    public ParticleSystem particle;
    public ParticleSystem smoke;

    private void Start()
    {
        if (particle == null)
        {
            particle = GetComponent<ParticleSystem>();
        }

        if(smoke != null)
        {
            // For example, a lifetime of 1 s spawns smoke at 0.9 s and destroys this object at 2
            // s.
            Invoke("SmokeEffect", particle.main.startLifetimeMultiplier - 0.1f);
        }

        Destroy(gameObject, particle.main.startLifetimeMultiplier * 2);
    }

    public void SmokeEffect()
    {
        ParticleSystem.Particle[] particles = new ParticleSystem.Particle[2];

        particle.GetParticles(particles);
        // The particle position is rotated by this object's rotation and then offset by its
        // position, treating it as local-space.
        Vector3 particlePos = gameObject.transform.rotation * particles[0].position;
        Vector3 smokePos = gameObject.transform.position + particlePos;

        ParticleSystem smokeInstance = Instantiate(smoke, smokePos, Quaternion.identity);
        Destroy(smokeInstance.gameObject, smokeInstance.main.startLifetimeMultiplier * 2);

    }
}
