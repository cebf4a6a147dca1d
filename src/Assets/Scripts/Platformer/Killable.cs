/*
 * Tracks integer health that starts full in Start, raising OnHit for non-lethal damage and OnDeath
 * when health reaches zero, where it is clamped.
 */
using System;
using UnityEngine;

using TelneRen.Extensions;

public class Killable : MonoBehaviour
{
    public int maxHealth;

    public EventHandler<DamageArgs> OnHit;
    public EventHandler<DamageArgs> OnDeath;
    public EventHandler OnHealthRestore;

    int currentHealth;

    /// <summary>
    /// Also true before Start runs, since currentHealth starts at 0.
    /// </summary>
    public bool Dead { get { return currentHealth <= 0; } }

    private void Start()
    {
        RestoreFullHealth();
    }

    /// <summary>
    /// Each further call while dead raises OnDeath again, because health is re-clamped to 0 every
    /// time; negative damage raises health and raises OnHit.
    /// </summary>
    public void Damage(int damage, Damager source)
    {
        currentHealth -= damage;

        if (currentHealth <= 0)
        {
            currentHealth = 0;
            OnDeath.SafeInvoke(this, new DamageArgs(damage, source));
        }
        else
        {
            OnHit.SafeInvoke(this, new DamageArgs(damage, source));
        }
    }

    public void RestoreFullHealth()
    {
        currentHealth = maxHealth;
        OnHealthRestore.SafeInvoke(this, EventArgs.Empty);
    }

    public class DamageArgs : EventArgs
    {
        public readonly int damage;
        public readonly Damager damageSource;

        public DamageArgs(int newDamage, Damager newDamageSource)
        {
            damage = newDamage;
            damageSource = newDamageSource;
        }
    }
}
