/*
 * Drives one power-up button: it shows the product's sprite and owned count, spends one unit
 * through EmojiPowerupManager when activated, and drains a progress bar while the power-up lasts.
 * Count changes arrive through PlayerDataManager's product event and refresh the button only when
 * no power-up is running. When the bar empties the power-up is deactivated and the button
 * re-enabled if units remain, otherwise left disabled. Setup must be called before any product
 * event arrives.
 */
using UnityEngine;
using UnityEngine.UI;
using Gallanix.BattleSystem;
using TelneRen.Utils;

public class EmojiPowerUpIcon : MonoBehaviour
{
    [SerializeField] private Button emojiButton = null;
    [SerializeField] private Image emojiImage = null;
    [SerializeField] private Image progressImage = null;
    [SerializeField] private Text countText = null;

    private bool active;

    /// <summary>
    /// Setting this from outside activates the power-up on the next Update.
    /// </summary>
    public bool activateNow;
    private PlayerProductData refProductData;
    private int refCount;

    private EmojiPowerupManager refManager;

    private void Update()
    {
        if(activateNow)
        {
            activateNow = false;

            ActivatePowerUp();
        }

        if(active)
        {
            // Drains 0.1 of the bar per second, so a power-up lasts about ten seconds from a full
            // bar.
            progressImage.fillAmount -= Time.deltaTime * 0.1f;

            if(progressImage.fillAmount <= 0f)
            {
                if (refCount > 0)
                {
                    refManager.DeactivatePowerup(refProductData);
                    EnablePowerUp();
                }
                else
                {
                    DisablePowerUp();
                }
            }
        }
    }

    private void OnEnable()
    {
        MonoSingleton<PlayerDataManager>.Instance.OnProductUpdated += OnProductUpdated;
    }

    private void OnDisable()
    {
        MonoSingleton<PlayerDataManager>.Instance.OnProductUpdated -= OnProductUpdated;
    }

    public void Setup(EmojiPowerupManager manager, PlayerProductData productData)
    {
        emojiImage.sprite = productData.sprite;

        refProductData = productData;
        refManager = manager;

        // Passing the same product makes the ID check match, so the count and button state are
        // filled in at once.
        OnProductUpdated(productData);
    }

    public void ActivatePowerUp()
    {
        refManager.ActivatePowerup(refProductData);
        emojiButton.interactable = false;
        progressImage.fillAmount = 1.0f;
        active = true;
    }

    private void DisablePowerUp()
    {
        // Raises the manager's deactivation event even if the power-up was never active, e.g. when
        // the count is first read as zero.
        refManager.DeactivatePowerup(refProductData);

        emojiButton.interactable = false;
        active = false;
        progressImage.fillAmount = 0f;
    }

    private void EnablePowerUp()
    {
        emojiButton.interactable = true;
        progressImage.fillAmount = 0f;
        active = false;
    }

    private void UpdateCount()
    {
        if (refProductData != null)
        {
            int count = MonoSingleton<PlayerDataManager>.Instance.GetProductCount(refProductData);

            if(count < 0)
            {
                count = 0;
            }

            refCount = count;

            countText.text = string.Format("x{0}", refCount);

            if(!active)
            {
                if (refCount <= 0)
                {
                    DisablePowerUp();
                }
                else
                {
                    EnablePowerUp();
                }
            }
        }
    }

    private void OnProductUpdated(ProductData productData)
    {
        if (productData.ID == refProductData.ID)
        {
            UpdateCount();
        }
    }
}
