/*
 * Plays the victory sequence after a battle. A full-screen overlay shakes a hidden monster icon,
 * then reveals the defeated monster with burst effects. Pooled coin and ingredient icons then fly
 * out in a ring and on to the top bar before they are credited. BattleWonCoroutine is the entry
 * point, and it runs ShowMonsterIconCoroutine, AwardCoins and AwardIngredients one after another
 * by yielding on each. TurnOff puts every visual back in its hidden start state; it runs in Awake
 * and again at the start of each reveal, so the sequence can be replayed. Pools for both icon
 * prefabs are created once in Awake, before anything is spawned from them.
 */
using System.Collections;
using System.Collections.Generic;
using Gallanix;
using Gallanix.BattleSystem;
using Gallanix.LabSystem;
using DG.Tweening;
using TelneRen.Pooling;
using TelneRen.Utils;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class BattleWonPanel : OptimizedGameObject
{
    public Image backgroundImage;
    public Image sunRays1;
    public Image sunRays2;
    public Image iconHolder;
    public Image monsterIcon;
    public Image rumblingMonsterIcon;

    public GameObject resetButton;
    public ParticleSystem starsLoop;
    public ParticleSystem startBurst;

    public PooledObject uiCoin;
    public PooledObject uiIngredient;

    public RectTransform banner;

    public AudioClip gallanixWinsBattleSFX;
    public AudioClip gallanixGetsPrizesSFX;

    CanvasGroup canvasGroup;
    Coroutine showIconCoroutine;

    /// <summary>
    /// The pools must exist before AwardCoins or AwardIngredients spawn from them, and TurnOff
    /// keeps the panel hidden until a battle is won.
    /// </summary>
    void Awake()
    {
        canvasGroup = GetComponent<CanvasGroup>();

        PoolManager.Instance.CreatePoolForPrefab(uiCoin);
        PoolManager.Instance.CreatePoolForPrefab(uiIngredient);

        TurnOff();
    }

    /// <summary>
    /// Each yield waits for the previous step to finish, so the reset button appears only at the
    /// very end of the sequence.
    /// </summary>
    public IEnumerator BattleWonCoroutine(MonsterData monsterData)
    {
        CachedAudioSource.Play(gallanixWinsBattleSFX);

        yield return ShowMonsterIconCoroutine(monsterData);

        yield return new WaitForSeconds(1.5f);

        banner.gameObject.SetActive(true);
        // Alpha is set to zero first so the three-second fade always starts from transparent; the
        // fade is not awaited and runs alongside the awards.
        banner.GetComponent<CanvasGroup>().alpha = 0;
        banner.GetComponent<CanvasGroup>().DOFade(1, 3).SetEase(Ease.Linear);

        CachedAudioSource.Play(gallanixGetsPrizesSFX);

        yield return AwardCoins(monsterData);
        yield return AwardIngredients(monsterData);

        yield return new WaitForSeconds(1);

        BestiaryPanel bestiaryPanel = FindObjectOfType<BestiaryPanel>();

        if (bestiaryPanel != null)
        {
            // When the monster has a related entry, the bestiary shows that entry instead of the
            // monster that was fought.
            if (monsterData.relatedMonsterData != null)
            {
                monsterData = monsterData.relatedMonsterData;
            }

            bestiaryPanel.ShowMonster(monsterData);
        }

        yield return new WaitForSeconds(1);

        banner.gameObject.SetActive(false);

        resetButton.SetActive(true);
    }

    IEnumerator AwardCoins(MonsterData monsterData)
    {
        // The economy multiplier is looked up per scene: a scene named Level-3 reads the key
        // Level3MonsterDrop.
        string economyAwardKey = SceneManager.GetActiveScene().name.Replace("-", string.Empty) + "MonsterDrop";
        int coinAward = (int)(monsterData.currencyAward * Economy.GetValueForKey(economyAwardKey));
        // The scaled award is halved, and it falls back to 100 when that leaves zero or less; for
        // example, currencyAward 50 with a multiplier of 2 gives 100, which is halved to 50.
        coinAward /= 2;

        if (coinAward <= 0)
        {
            coinAward = 100;
        }

        // One coin icon is shown per ten currency, capped at 20, with 10 icons when the award is
        // under ten; for example, 50 gives 5 icons, 1000 gives 20, and 5 gives 0, which is raised
        // to 10.
        int coinCount = coinAward / 10 <= 20 ? (coinAward / 10) : 20;

        if (coinCount <= 0)
        {
            coinCount = 10;
        }

        // Icons land evenly around a circle of radius 250; with 4 coins they sit 90 degrees apart
        // at (250,0), (0,250), (-250,0) and (0,-250).
        float angleSection = 360f / coinCount;

        List<RectTransform> rectTransformList = new List<RectTransform>();
        
        for (int i = 0; i < coinCount; i++)
        {
            // Each coin spawns at the panel's origin and is parented to it, so the
            // anchored-position tween is relative to the panel.
            PooledObject newCoin = PoolManager.Instance.SpawnAt(uiCoin, Vector3.zero, Quaternion.identity, parent: transform, movedDefaultPoolParent: gameObject);
            newCoin.transform.localScale = Vector3.one;

            newCoin.GetComponent<RectTransform>().DOAnchorPos(new Vector3(Mathf.Cos(angleSection * i * Mathf.Deg2Rad) * 250,
                                                                          Mathf.Sin(angleSection * i * Mathf.Deg2Rad) * 250,
                                                                          0),
                                                                          1).SetEase(Ease.OutQuad);

            rectTransformList.Add(newCoin.GetComponent<RectTransform>());
            // Coins spawn 0.1 seconds apart, so the ring fills in one coin at a time.
            yield return new WaitForSeconds(0.1f);
        }

        yield return new WaitForSeconds(1);

        // Without a top bar the coins just fade where they are; either way, each coin goes back to
        // its pool after one second.
        TopBarPanel topBarPanel = FindObjectOfType<TopBarPanel>();

        foreach(RectTransform rectTransform in rectTransformList)
        {
            if (topBarPanel != null)
            {
                // A random offset of up to 0.2 seconds either way staggers when the coins reach
                // the currency icon.
                float randomAmount = UnityEngine.Random.Range(-0.2f, 0.2f);

                rectTransform.GetComponent<RectTransform>().DOMove(topBarPanel.currencyIcon.transform.position, 1 + randomAmount).SetEase(Ease.InOutExpo);
                rectTransform.GetComponent<RectTransform>().DOScale(new Vector3(0.5f, 0.5f, 1), 1 + randomAmount).SetEase(Ease.InOutExpo);
                rectTransform.GetComponent<Image>().DOFade(0, 1 + randomAmount).SetEase(Ease.InOutExpo);
                rectTransform.GetComponent<PooledObject>().Despawn(1);
            }
            else
            {
                rectTransform.GetComponent<Image>().DOFade(0, 1);
                rectTransform.GetComponent<PooledObject>().Despawn(1);
            }
        }

        // Currency is credited 0.65 seconds into the flight without waiting for the tweens, so the
        // player's total changes while coins are still moving.
        yield return new WaitForSeconds(0.65f);

        PlayerDataManager.Instance.CurrencyAmount += coinAward;
    }

    IEnumerator AwardIngredients(MonsterData monsterData)
    {
        // Same ring layout as the coins, but at radius 150, with one icon per awarded ingredient.
        float angleSection = 360 / monsterData.IngredientsAward;
        List<RectTransform> rectTransformList = new List<RectTransform>();
        int levelNumber = -1;

        // The ingredient picks depend on the level number taken from the scene name: Level-3
        // splits to "3" and parses to 3, and any scene without "Level-" in its name draws as level
        // 1.
        if (SceneManager.GetActiveScene().name.Contains("Level-"))
        {
            levelNumber = int.Parse(SceneManager.GetActiveScene().name.Split('-')[1]);
        }

        for (int i = 0; i < monsterData.IngredientsAward; i++)
        {
            PooledObject newIngredient = PoolManager.Instance.SpawnAt(uiIngredient, Vector3.zero, Quaternion.identity, parent: transform, movedDefaultPoolParent: gameObject);
            newIngredient.transform.localScale = Vector3.one;

            if (levelNumber != -1)
            {
                newIngredient.GetComponent<UIIngredient>().SetIngredientData(IngredientManager.Instance.GetRandomIngredientForLevel(levelNumber));
            }
            else
            {
                newIngredient.GetComponent<UIIngredient>().SetIngredientData(IngredientManager.Instance.GetRandomIngredientForLevel(1));
            }

            newIngredient.GetComponent<RectTransform>().DOAnchorPos(new Vector3(Mathf.Cos(angleSection * i * Mathf.Deg2Rad) * 150,
                                                                          Mathf.Sin(angleSection * i * Mathf.Deg2Rad) * 150,
                                                                          0),
                                                                          1).SetEase(Ease.OutQuad);

            rectTransformList.Add(newIngredient.GetComponent<RectTransform>());
            yield return new WaitForSeconds(0.1f);
        }

        yield return new WaitForSeconds(1);

        TopBarPanel topBarPanel = FindObjectOfType<TopBarPanel>();

        foreach (RectTransform rectTransform in rectTransformList)
        {
            if (topBarPanel != null)
            {
                float randomAmount = UnityEngine.Random.Range(-0.2f, 0.2f);

                rectTransform.GetComponent<RectTransform>().DOMove(topBarPanel.mixerIcon.transform.position, 1 + randomAmount).SetEase(Ease.InOutExpo);
                rectTransform.GetComponent<RectTransform>().DOScale(new Vector3(0.5f, 0.5f, 1), 1 + randomAmount).SetEase(Ease.InOutExpo);
                rectTransform.GetComponent<Image>().DOFade(0, 1 + randomAmount).SetEase(Ease.InOutExpo);
                // Each ingredient adds itself to the inventory at 0.8 seconds plus its offset;
                // this method does not wait for that, so BattleWonCoroutine moves straight on.
                rectTransform.GetComponent<UIIngredient>().AddToInventory(0.8f + randomAmount);
                rectTransform.GetComponent<PooledObject>().Despawn(1 + randomAmount);
            }
            else
            {
                rectTransform.GetComponent<Image>().DOFade(0, 1);
                rectTransform.GetComponent<UIIngredient>().AddToInventory(0.8f);
                rectTransform.GetComponent<PooledObject>().Despawn(1);
            }
        }
    }

    /// <summary>
    /// TurnOff runs first so a replay starts with hidden visuals and the rumbling icon active
    /// again.
    /// </summary>
    IEnumerator ShowMonsterIconCoroutine(MonsterData monsterData)
    {
        TurnOff();

        canvasGroup.alpha = 1;
        canvasGroup.interactable = true;
        canvasGroup.blocksRaycasts = true;

        // CrossFadeAlpha changes the canvas renderer alpha, which TurnOff set to zero, so these
        // images fade in over one second.
        backgroundImage.CrossFadeAlpha(0.9f, 1, false);

        iconHolder.CrossFadeAlpha(0.9f, 1, false);
        rumblingMonsterIcon.CrossFadeAlpha(0.9f, 1, false);
        rumblingMonsterIcon.transform.DOShakePosition(1.5f, 1, 10, 90, false, true).SetEase(Ease.OutSine);

        // The rumbling icon punches at 1.25 and 2.5 seconds, the second punch larger, and is
        // swapped for the real icon at 3.75 seconds.
        yield return new WaitForSeconds(1.25f);

        rumblingMonsterIcon.transform.DOPunchScale(Vector3.one * 1.50f, 0.75f, 6, 0.5f);

        yield return new WaitForSeconds(1.25f);

        rumblingMonsterIcon.transform.DOPunchScale(Vector3.one * 2.50f, 0.75f, 6, 0.5f);

        yield return new WaitForSeconds(1.25f);

        rumblingMonsterIcon.gameObject.SetActive(false);

        monsterIcon.sprite = monsterData.bestiaryIcon;
        monsterIcon.CrossFadeAlpha(1, 0.1f, false);
        // From() tweens the scale from 0 up to the icon's current scale, so the monster pops in
        // with an elastic overshoot; the sun rays grow the same way over 1.5 and 2 seconds.
        monsterIcon.transform.DOScale(0, 1.5f).From().SetEase(Ease.OutElastic, 5f, 0.85f);

        startBurst.Play();
        sunRays1.CrossFadeAlpha(1, 1.5f, false);
        sunRays1.transform.DOScale(0, 1.5f).From().SetEase(Ease.OutSine);

        sunRays2.CrossFadeAlpha(1, 2f, false);
        sunRays2.transform.DOScale(0, 2f).From().SetEase(Ease.OutSine);

        starsLoop.Play();

        // This returns without waiting for the reveal tweens; the 1.5-second wait in
        // BattleWonCoroutine covers them.
        yield return null;
    }

    /// <summary>
    /// Zero-duration fades make the renderers invisible at once, and both particle systems are
    /// stopped and cleared so no leftover stars show on the next run. The rumbling icon is
    /// reactivated because the reveal deactivates it.
    /// </summary>
    public void TurnOff()
    {
        canvasGroup.alpha = 0;
        canvasGroup.interactable = false;
        canvasGroup.blocksRaycasts = false;

        backgroundImage.CrossFadeAlpha(0, 0, true);
        sunRays1.CrossFadeAlpha(0, 0, true);
        sunRays2.CrossFadeAlpha(0, 0, true);
        iconHolder.CrossFadeAlpha(0, 0, true);
        monsterIcon.CrossFadeAlpha(0, 0, true);
        rumblingMonsterIcon.gameObject.SetActive(true);
        rumblingMonsterIcon.CrossFadeAlpha(0, 0, true);

        resetButton.gameObject.SetActive(false);

        banner.transform.localScale = Vector3.one;
        banner.gameObject.SetActive(false);

        starsLoop.Stop();
        startBurst.Stop();

        starsLoop.Clear();
        startBurst.Clear();
    }
}
