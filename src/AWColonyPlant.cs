/*
 * Gives a team-owned plant a health pool; each hit lowers health without clamping, and at zero or
 * below the object is deactivated.
 */
using UnityEngine;

public sealed class AWColonyPlant : MonoBehaviour
{
    public int kind, team;
    public float capacity = 160, health = 160, cooldown;
    public AWCombatant builder;
    public bool IsDestroyed => health <= 0f;
    public void TakeDamage(float amount)
    {
        health -= amount;
        if (health <= 0f) gameObject.SetActive(false);
    }
}
