/*
 * Component with a public depth value and two private start positions.
 */
using TelneRen.Utils;
using UnityEngine;

public class Paralax : OptimizedGameObject
{
    public float depth;
    private Vector3 startCameraPosition;
    private Vector3 startPosition;

    void Start()
    {

    }

    void Update()
    {
    }
}
