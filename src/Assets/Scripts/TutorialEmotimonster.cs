/*
 * Counts deaths among the listed monsters while enabled. Once the count reaches the list size, it
 * raises the door 8 units over 2 seconds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TelneRen.Extensions;
using UnityEngine;

public class TutorialEmotimonster : MonoBehaviour
{
    public Transform door;
    public List<Killable> emotimonster;
    private int _monstersKilled;

    private void OnEnable()
    {
        foreach(Killable enemy in emotimonster)
        {
            enemy.OnDeath += OnDeath;
        }
    }

    private void OnDisable()
    {
        foreach(Killable enemy in emotimonster)
        {
            enemy.OnDeath -= OnDeath;
        }
    }

    private void OnDeath(object sender, Killable.DamageArgs args)
    {
        // The counter is never reset, so deaths from earlier enables still count.
        _monstersKilled++;

        if(emotimonster.Count <= _monstersKilled)
        {
            StartCoroutine("OpenDoor");
        }
    }


    private IEnumerator OpenDoor()
    {
        float _time = 0f;
        Vector3 _start = door.position;
        Vector3 _destination = _start + Vector3.up * 8f;

        while(_time < 2f)
        {
            _time += Time.deltaTime;
            // _time * 0.5 maps 0–2 s onto 0–1. Lerp clamps t, so the last frame lands on the
            // destination.
            door.position = Vector3.Lerp(_start, _destination, _time * 0.5f);
            yield return null;
        }

    }
}
