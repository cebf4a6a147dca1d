/*
 * Declares a Unity component class with no members or behaviour of its own.
 */
using UnityEngine;

public class AnimatedEye : MonoBehaviour {
}
