/*
 * Pooled UI image for one ingredient. Each spawn from the pool resets it to opaque white at unit
 * scale, and SetIngredientData shows the ingredient's sprite. AddToInventory adds one of that
 * ingredient to the player's data after a delay.
 */
using System.Collections;
using Gallanix.LabSystem;
using TelneRen.Pooling;
using UnityEngine;
using UnityEngine.UI;
using TelneRen.Utils;

public class UIIngredient : OptimizedPooledObject
{
    private IngredientData _ingredientData;
    private Image _image;

    private void Awake()
    {
        _image = GetComponent<Image>();
    }

    private void OnEnable()
    {
        CachedPooledObject.OnSpawn += OnSpawn;
    }

    private void OnDisable()
    {
        CachedPooledObject.OnSpawn -= OnSpawn;
    }

    /// <summary>
    /// Runs on each spawn while the object is enabled, so a reused image starts opaque and at unit
    /// scale.
    /// </summary>
    private void OnSpawn()
    {
        _image.color = new Color(1, 1, 1, 1);
        transform.localScale = Vector3.one;
    }

    public void SetIngredientData(IngredientData ingredient)
    {
        _ingredientData = ingredient;
        _image.sprite = ingredient.sprite;
    }

    public void AddToInventory(float delay)
    {
        // The coroutine runs on this object, so if it is deactivated before the delay ends, the
        // ingredient is never added.
        StartCoroutine(AddToInventoryCoroutine(delay));
    }

    private IEnumerator AddToInventoryCoroutine(float delay)
    {
        yield return new WaitForSeconds(delay);
        MonoSingleton<PlayerDataManager>.Instance.AddIngredient(_ingredientData, 1);
    }
}
