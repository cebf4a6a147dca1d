/*
 * Scene-wide singleton that spends one unit of a product when a power-up starts and raises
 * OnPowerupActivated or OnPowerupDeactivated with that product for any listeners.
 */
using System;
using UnityEngine;
using Gallanix.BattleSystem;
using TelneRen.Utils;
using TelneRen.Extensions;

public class EmojiPowerupManager : MonoSingleton<EmojiPowerupManager>
{
    public Action<PlayerProductData> OnPowerupActivated;
    public Action<PlayerProductData> OnPowerupDeactivated;

    [SerializeField] private EmojiPowerUpIcon powerUpIcon = null;
    [SerializeField] private Transform emojiHolder = null;

    private void Start()
    {
        CreatePowerUpIcons();
    }

    private void CreatePowerUpIcons()
    {
    }

    public void ActivatePowerup(PlayerProductData productData)
    {
        MonoSingleton<PlayerDataManager>.Instance.RemoveProduct(productData, 1);
        OnPowerupActivated.SafeInvoke(productData);
    }

    /// <summary>
    /// Only raises the event; the unit spent on activation is not returned.
    /// </summary>
    public void DeactivatePowerup(PlayerProductData productData)
    {
        OnPowerupDeactivated.SafeInvoke(productData);
    }
}
