/*
 * Tuning asset that holds the jump, run, acceleration, terminal fall speed and gravity values read
 * by Player.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "PlayerMovSet")]
public class PlayerMovementSet : ScriptableObject
{
    public float jumpSpeed;
    public float moveSpeed;
    public float acceleration;
    public float terminalVelocity;
    public float gravity = 9.8f;
}
