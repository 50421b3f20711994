using UnityEngine;

public class ImpactReceiver : GameAssets
{
    public CharacterController characterController;

    public float mass = 1f;
    public float forceBack = 10f;
    public Vector3 impact = Vector3.zero;

    void Update()
    {
        // impact is pushed back to zero using deltaTime to ensure a gradual stop.
        if (impact.magnitude > 0.2f)
        {
            // 'impact' is applied using deltaTime to scale the push over the time between frames.
            // forceBack slows the impact down, giving it a more natural decay
            characterController.Move(impact * deltaTime);
        }

        // Lerp by forceBack times deltaTime; once that product reaches 1, the impact is cleared in
        // a single frame.
        impact = Vector3.Lerp(impact, new Vector3(0f, 0f, 0f), forceBack * deltaTime);
    }

    /// <summary>
    /// Pushes are added together. A zero customMass falls back to this object's mass.
    /// </summary>
    public void AddImpact(Vector3 dir, float force, float customMass = 0f)
    {
        // Important: Normalize the impact direction, so forces are applied evenly
        Vector3 impactDir = new Vector3(dir.x, dir.y, dir.z);
        impactDir.Normalize();

        // If no mass is supplied it will be the mass of the entity using this part of the code
        if (customMass == 0f) customMass = mass;

        this.impact += impactDir.normalized * force / customMass;
    }
}
