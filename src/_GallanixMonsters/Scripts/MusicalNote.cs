/*
 * A pooled music note effect. On each spawn it picks a random sprite from noteSprites and restores
 * full alpha. Animate moves it up to 10 units in a random direction over 1.5 to 2 s with a cubic
 * ease-out. It also fades it over 2 s, and when the fade completes the note despawns back to its
 * pool.
 */
using DG.Tweening;

using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using TelneRen.Pooling;
using TelneRen.Utils;

public class MusicalNote : MonoBehaviour
{
    public List<Sprite> noteSprites;
    public Image image;

    #region MONO_METHODS
    private void OnEnable()
    {
        // The handler is attached only while the note is enabled and removed again in OnDisable.
        GetComponent<PooledObject>().OnSpawn += OnSpawn;
    }

    private void OnDisable()
    {
        GetComponent<PooledObject>().OnSpawn -= OnSpawn;
    }
    #endregion

    public void Animate()
    {
        var randomCircle = UnityEngine.Random.insideUnitCircle * 10;
        var newPosition = transform.position + new Vector3(randomCircle.x, randomCircle.y);

        transform.DOMove(newPosition, 1.5f + UnityEngine.Random.Range(0, 0.5f)).SetEase(Ease.OutCubic);
        image.DOFade(0, 2).OnComplete(Despawn);
    }

    private void OnSpawn()
    {
        if(noteSprites.Count > 0)
        {
            image.sprite = noteSprites[UnityEngine.Random.Range(0, noteSprites.Count)];
        }

        image.color = new Color(image.color.r, image.color.g, image.color.b, 1);
    }

    private void Despawn()
    {
        GetComponent<PooledObject>().Despawn();
    }
}
