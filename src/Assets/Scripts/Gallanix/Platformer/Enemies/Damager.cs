/*
 * Deals damage on trigger entry to any collider that carries a Killable, passing itself as the
 * source.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class Damager : MonoBehaviour
{
    public int damage;

    private Killable _tempKillable;
    private void OnTriggerEnter(Collider other)
    {
        _tempKillable = other.GetComponent<Killable>();
        if (_tempKillable != null)
        {
            _tempKillable.Damage(damage, this);
        }
    }
}
