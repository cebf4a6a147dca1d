/*
 * Runs the bestiary book: a cover, five page tabs, and a sheet that lists one page's monsters and
 * details the selected one. HandleShow, raised by the top bar or pause panel events, opens the
 * book on the cover. ChangePage rebuilds the grid of BestiaryMonsterButton widgets for a page and
 * selects its first entry. SetMonsterData fills the sheet with art, attacks, localized lore and
 * the prices of three unlockable entries. Unlock progress is a per-monster string in
 * PlayerDataManager.CapturedMonsterBestiaryDict, and BuyItem and HandleCurrencyUpdate rely on
 * monsterData, available and priceArr having been set by SetMonsterData.
 */
using System.Collections;
using System.Collections.Generic;
using Gallanix.BattleSystem;
using DG.Tweening;
using TelneRen.Spine;
using TelneRen.UI;
using I2.Loc;
using Spine.Unity;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TelneRen.Utils;
using TelneRen.Extensions;


public class BestiaryPanel : PanelBase
{
    public GameObject monsterButton;
    public Transform monstersRoot;

    public PanelBase coverPanel;
    public PanelBase sheetPanel;

    public Text usernameLabel;
    public Image monsterImage;

    /// <summary>
    /// Current page number, 1 to 5, written only by ChangePage after its range check passes.
    /// </summary>
    [HideInInspector]
    public int level;

    /// <summary>
    /// Page tabs indexed by page minus one; ChangePage slides the chosen tab to x 350 and the
    /// others to 332.
    /// </summary>
    public RectTransform[] levelButtons;

    public GameObject attackPrefab;
    public Transform attackRoot;
    /// <summary>
    /// Attack icons for the selected monster; SetMonsterData destroys these objects before it adds
    /// new ones.
    /// </summary>
    public List<GameObject> attackList = new List<GameObject>();

    public Text likesText;
    public Text strengthText;
    public Text personalityText;
    public Text secretText;

    public Text strengthPrice;
    public Text personalityPrice;
    public Text secretPrice;

    /// <summary>
    /// Three buy buttons, whose index is the BuyItem id and the position in the unlock string.
    /// </summary>
    public List<GameObject> purchaseButons;
    public GameObject spineHolder;

    /// <summary>
    /// Active only while the selected monster is captured.
    /// </summary>
    public List<GameObject> sheetElements;

    public Text monsterName;

    public List<Image> tokenEmojiImageList;

    public GameObject empathyBadge;
    


    /// <summary>
    /// Monster button objects created by ChangePage; HandleShow and ChangePage both destroy these
    /// objects.
    /// </summary>
    private List<GameObject> widgetList = new List<GameObject>();
    /// <summary>
    /// Button components in the same order as GetMonstersByBestiaryPage returns the page's
    /// monsters, so ShowMonster can find a button by list index.
    /// </summary>
    private List<BestiaryMonsterButton> monsterButtonList = new List<BestiaryMonsterButton>();

    private MonsterData monsterData;

    private TopBarPanel _topBarPanel;
    private PausePanel _pausePanel;

    /// <summary>
    /// Captured state of the selected monster; HandleCurrencyUpdate does nothing while this is
    /// false.
    /// </summary>
    private bool available;
    /// <summary>
    /// Prices of entries 1 to 3 for the selected monster, read from Economy with the keys
    /// economyKey_1, _2 and _3.
    /// </summary>
    private int[] priceArr;

    protected override void Init()
    {
        // Uses the stored user name with its first letter capitalized, or the word Gallanix when
        // the name is null or empty.
        usernameLabel.text = string.IsNullOrEmpty(MonoSingleton<PlayerDataManager>.Instance.userName) ? "Gallanix" : MonoSingleton<PlayerDataManager>.Instance.userName.CapitalizeFirstChar();
    }

    private void OnEnable()
    {
        // The found panels are cached so that OnDisable unsubscribes from the same instances it
        // subscribed to here.
        _topBarPanel = FindObjectOfType<TopBarPanel>();
        if (_topBarPanel != null)
        {
            _topBarPanel.OnShowBestiary += HandleShow;
        }

        _pausePanel = FindObjectOfType<PausePanel>();
        if (_pausePanel != null)
        {
            _pausePanel.OnShowBestiary += HandleShow;
        }

        // The currency hook is skipped when no PlayerDataManager instance exists; OnDisable makes
        // the same check.
        if (MonoSingleton<PlayerDataManager>.Instance != null)
            MonoSingleton<PlayerDataManager>.Instance.OnCurrencyUpdated += HandleCurrencyUpdate;

        OnShowStarted += PlayMusic;
        OnHideStarted += StopMusic;
    }

    private void OnDisable()
    {
        if (_topBarPanel != null)
        {
            _topBarPanel.OnShowBestiary -= HandleShow;
        }

        if (_pausePanel != null)
        {
            _pausePanel.OnShowBestiary -= HandleShow;
        }

        if (MonoSingleton<PlayerDataManager>.Instance != null)
            MonoSingleton<PlayerDataManager>.Instance.OnCurrencyUpdated -= HandleCurrencyUpdate;

        OnShowStarted -= PlayMusic;
        OnHideStarted -= StopMusic;
    }

    private void PlayMusic()
    {
        MusicManager.Instance.PlayMusic(EMusic.HomeMusic);
    }

    private void StopMusic()
    {
        // Music stops on hide only when the active scene name contains Level; in other scenes the
        // home music keeps playing.
        if (SceneManager.GetActiveScene().name.Contains("Level"))
            MusicManager.Instance.StopMusic();
    }

    /// <summary>
    /// Opens the book on its cover and hides the top bar parts so they do not overlap the panel.
    /// </summary>
    public void HandleShow()
    {
        Show(true);
        
        if(_topBarPanel!= null)
        {
            _topBarPanel.HideMonster();
            _topBarPanel.HideMixer();
            _topBarPanel.HidePauseButton();
            _topBarPanel.HideTopBar();
        }

        // The cover is in front and the sheet hidden, so no monster details show until a page is
        // picked through ChangePage.
        coverPanel.Show(true);
        sheetPanel.Hide(true);
        foreach (var obj in widgetList)
        {
            Destroy(obj);
        }

        // 332 is the resting tab position that ChangePage also uses, so after this no tab looks
        // selected.
        for (int i = 0; i < levelButtons.Length; i++)
        {
            levelButtons[i].anchoredPosition = new Vector2(332, levelButtons[i].anchoredPosition.y);
        }

        // Every emoji image shows the player's token sprite when the emoji id has an entry in
        // SpriteDict; otherwise every image is disabled.
        foreach (var item in tokenEmojiImageList)
        {
            if (MonoSingleton<TokenEmojiManager>.Instance.SpriteDict.ContainsKey(MonoSingleton<PlayerDataManager>.Instance.emojiId))
            {
                item.enabled = true;
                item.sprite = MonoSingleton<TokenEmojiManager>.Instance.SpriteDict[MonoSingleton<PlayerDataManager>.Instance.emojiId];
            }
            else
                item.enabled = false;
        }
    }

    /// <summary>
    /// Restores the top bar and clears its pause state, then saves before sliding the panel away.
    /// With a connection it saves to the server and then locally with false; offline it saves only
    /// locally, with true.
    /// </summary>
    public void HandleHide()
    {
        
        if(_topBarPanel!= null)
        {
            _topBarPanel.ShowMonster();
            _topBarPanel.ShowMixer();
            _topBarPanel.ShowPauseButton();
            _topBarPanel.ShowTopBar();
            _topBarPanel.DeactivatePause();
            Debug.Log("hide bestiary uto");
        }

        if(MonoSingleton<ConnectivityManager>.Instance.IsConnected())
        {
            MonoSingleton<SaveStateManager>.Instance.SaveToServer();
            MonoSingleton<SaveStateManager>.Instance.SaveLocally(false);
        }
        else
        {
            MonoSingleton<SaveStateManager>.Instance.SaveLocally(true);
        }
        
        Hide(true);
    }

    /// <summary>
    /// Opens the book directly on one monster's sheet. A monster with relatedMonsterData is swapped
    /// for that entry first, so the page and the index lookup both use the related data.
    /// </summary>
    public void ShowMonster(MonsterData monsterData)
    {
        if (monsterData.relatedMonsterData != null)
        {
            monsterData = monsterData.relatedMonsterData;
        }

        Show(true);
        ChangePage(monsterData.bestiaryPage);

        // ChangePage has selected the page's first monster; this selects the requested one
        // instead. For example, the third monster in page 2's list gives index 2 and selects
        // monsterButtonList[2]. The monster must be in that page's list for the lookup to hit a
        // button.
        var monstersByPage = MonoSingleton<MonsterManager>.Instance.GetMonstersByBestiaryPage(monsterData.bestiaryPage);
        int index = monstersByPage.IndexOf(monsterData);
        monsterButtonList[index].SetMonsterData();
        
        if(_topBarPanel!= null)
        {
            _topBarPanel.HideMonster();
            _topBarPanel.HideMixer();
            _topBarPanel.HidePauseButton();
            _topBarPanel.HideTopBar();
        }
    }

    protected override IEnumerator ShowAnimation()
    {
        // Tweens anchored y to 0 over one second and waits the same second, so the coroutine ends
        // when the tween does.
        CachedRectTransform.DOAnchorPosY(0f, 1f).SetEase(Ease.InOutExpo);
        yield return new WaitForSeconds(1f);
    }

    protected override IEnumerator HideAnimation()
    {
        // Moves the panel up by its own height, which takes it out of its resting position.
        CachedRectTransform.DOAnchorPosY(CachedRectTransform.rect.size.y, 1f).SetEase(Ease.InOutExpo);
        yield return new WaitForSeconds(1f);
    }

    protected override void ShowImmediate()
    {
        // Same end position as ShowAnimation, set at once with x kept.
        CachedRectTransform.anchoredPosition = new Vector2(CachedRectTransform.anchoredPosition.x, 0f);
    }

    protected override void HideImmediate()
    {
        // Same end position as HideAnimation, set at once with x kept.
        CachedRectTransform.anchoredPosition = new Vector2(CachedRectTransform.anchoredPosition.x, CachedRectTransform.rect.size.y);
    }

    /// <summary>
    /// Pages outside 1 to 5 are ignored and nothing changes. For page 3, tabs 0, 1, 3 and 4 slide
    /// to x 332 over 0.75 s and tab 2 slides to x 350 over 1 s.
    /// </summary>
    public void ChangePage(int level)
    {
        if (level > 0 && level <= 5)
        {
            for (int i = 0; i < levelButtons.Length; i++)
            {
                if (i != level - 1)
                {
                    levelButtons[i].DOAnchorPosX(332, .75f);
                }
            }

            levelButtons[level - 1].DOAnchorPosX(350, 1f);
            this.level = level;

            coverPanel.Hide(true);
            sheetPanel.Show(true);

            foreach (var obj in widgetList)
            {
                Destroy(obj);
            }

            var currentMonsterList = MonoSingleton<MonsterManager>.Instance.GetMonstersByBestiaryPage(level);
            // Cleared so that list indices refer only to the new page's buttons.
            monsterButtonList.Clear();

            for (int i = 0; i < currentMonsterList.Count; i++)
            {
                var buttonObj = Instantiate(monsterButton);
                // With worldPositionStays false, the button keeps its prefab layout values
                // relative to the new parent.
                buttonObj.transform.SetParent(monstersRoot, false);
                buttonObj.GetComponent<BestiaryMonsterButton>().UpdateInfo(currentMonsterList[i], this);
                widgetList.Add(buttonObj);

                // Selecting the first button fills the sheet as soon as the page opens.
                if (i == 0)
                {
                    buttonObj.GetComponent<BestiaryMonsterButton>().SetMonsterData();
                }

                monsterButtonList.Add(buttonObj.GetComponent<BestiaryMonsterButton>());
            }


            // This runs after the first button's SetMonsterData has set the image to white or
            // black. After a page change the static sprite is therefore invisible until another
            // button sets its color.
            monsterImage.color = Color.clear;
        }
    }

    /// <summary>
    /// Fills the sheet for one monster. A captured monster shows in white with its name and sheet
    /// elements. An uncaptured one is a black silhouette with its sheet elements hidden, and
    /// monsterName keeps its previous text.
    /// </summary>
    public void SetMonsterData(MonsterData monsterData, bool isAvailable)
    {
        this.monsterData = monsterData;
        this.available = isAvailable;
        
        if (isAvailable)
        {
            monsterImage.color = Color.white;
        }
        else
        {
            monsterImage.color = Color.black;
        }

        monsterImage.sprite = monsterData.sprite;

        // Removes the Spine object left by the previous selection.
        for (int i = spineHolder.transform.childCount - 1; i >= 0; i--)
        {
            Destroy(spineHolder.transform.GetChild(i).gameObject);
        }

        // The prefab path is built from uiSpinePlayerName; a name X loads Prefabs/Characters/X
        // from Resources.
        var spinePrefab = Resources.Load<GameObject>("Prefabs/Characters/" + monsterData.uiSpinePlayerName);
        var spineObj = Instantiate(spinePrefab,
            Vector3.zero,
            Quaternion.identity,
            spineHolder.transform);

        // Reset after parenting so the Spine copy sits at the holder's origin at unit scale.
        spineObj.transform.localPosition = Vector3.zero;
        spineObj.transform.localScale = Vector3.one;

        spineObj.GetComponent<SpineAnimationPlayer>().Play(0, "Idle", 1f, true);

        if (isAvailable)
        {
            spineObj.GetComponentInChildren<SkeletonGraphic>().color = Color.white;

            foreach (var obj in sheetElements)
            {
                obj.SetActive(true);
            }

            monsterName.text = monsterData.GetName();
        }
        else
        {
            spineObj.GetComponentInChildren<SkeletonGraphic>().color = Color.black;

            foreach (var obj in sheetElements)
            {
                obj.SetActive(false);
            }
            
        }

        foreach (var attack in attackList)
        {
            Destroy(attack);
        }


        // Monsters with gallanixStarts list up to eight named product slots in this fixed order,
        // skipping any that are null. Other monsters list every entry of availableProducts in
        // order.
        if (monsterData.gallanixStarts)
        {
            if (monsterData.GratitudeProuctData != null)
            {
                var attack = Instantiate(attackPrefab);
                attack.transform.SetParent(attackRoot, false);
                attack.GetComponent<Image>().sprite = monsterData.GratitudeProuctData.sprite;
                attackList.Add(attack);
            }

            if (monsterData.AggressionProuctData != null)
            {
                var attack = Instantiate(attackPrefab);
                attack.transform.SetParent(attackRoot, false);
                attack.GetComponent<Image>().sprite = monsterData.AggressionProuctData.sprite;
                attackList.Add(attack);
            }

            if (monsterData.CelebrateProductData != null)
            {
                var attack = Instantiate(attackPrefab);
                attack.transform.SetParent(attackRoot, false);
                attack.GetComponent<Image>().sprite = monsterData.CelebrateProductData.sprite;
                attackList.Add(attack);
            }

            if (monsterData.DoubtProductData != null)
            {
                var attack = Instantiate(attackPrefab);
                attack.transform.SetParent(attackRoot, false);
                attack.GetComponent<Image>().sprite = monsterData.DoubtProductData.sprite;
                attackList.Add(attack);
            }

            if (monsterData.AngryProductData != null)
            {
                var attack = Instantiate(attackPrefab);
                attack.transform.SetParent(attackRoot, false);
                attack.GetComponent<Image>().sprite = monsterData.AngryProductData.sprite;
                attackList.Add(attack);
            }

            if (monsterData.SadProductData != null)
            {
                var attack = Instantiate(attackPrefab);
                attack.transform.SetParent(attackRoot, false);
                attack.GetComponent<Image>().sprite = monsterData.SadProductData.sprite;
                attackList.Add(attack);
            }

            if (monsterData.MehProductData != null)
            {
                var attack = Instantiate(attackPrefab);
                attack.transform.SetParent(attackRoot, false);
                attack.GetComponent<Image>().sprite = monsterData.MehProductData.sprite;
                attackList.Add(attack);
            }

            if (monsterData.FinalHitProductData != null)
            {
                var attack = Instantiate(attackPrefab);
                attack.transform.SetParent(attackRoot, false);
                attack.GetComponent<Image>().sprite = monsterData.FinalHitProductData.sprite;
                attackList.Add(attack);
            }
        }
        else
        {
            foreach (var product in monsterData.availableProducts)
            {
                var attack = Instantiate(attackPrefab);
                attack.transform.SetParent(attackRoot, false);
                attack.GetComponent<Image>().sprite = product.sprite;
                attackList.Add(attack);
            }
        }

        // Lore text comes from the localization keys Bestiary/<base id>_PERSONALITY, _SECRET,
        // _STRENGTH and _LIKES.
        personalityText.text = ScriptLocalization.Get("Bestiary/" + monsterData.GetBaseId() + "_PERSONALITY");
        secretText.text = ScriptLocalization.Get("Bestiary/" + monsterData.GetBaseId() + "_SECRET");
        strengthText.text = ScriptLocalization.Get("Bestiary/" + monsterData.GetBaseId() + "_STRENGTH");
        likesText.text = ScriptLocalization.Get("Bestiary/" + monsterData.GetBaseId() + "_LIKES");

        priceArr = new int[] {
                Economy.GetValueForKey(monsterData.economyKey + "_1"),
                Economy.GetValueForKey(monsterData.economyKey + "_2"),
                Economy.GetValueForKey(monsterData.economyKey + "_3")
            };

        // personalityPrice shows index 0, secretPrice index 1 and strengthPrice index 2. These are
        // the indices the purchase buttons and BuyItem use.
        personalityPrice.text = priceArr[0].ToString();
        secretPrice.text = priceArr[1].ToString();
        strengthPrice.text = priceArr[2].ToString();

        // For a captured monster, position i of the unlock string decides button i: '1' hides it
        // as bought, and any other character shows it enabled. For example, "10100" hides buttons
        // 0 and 2 and shows button 1. The monster must be a key in the dictionary, and its string
        // must be at least three characters.
        if (isAvailable)
        {
            var currentUnlockedData = MonoSingleton<PlayerDataManager>.Instance.CapturedMonsterBestiaryDict[monsterData];
            for (int i = 0; i < 3; i++)
            {
                var item = currentUnlockedData[i];
                
                if (item == '1')
                {
                    purchaseButons[i].SetActive(false);
                }
                else
                {
                    purchaseButons[i].GetComponent<Button>().interactable = true;
                    purchaseButons[i].SetActive(true);
                }
            }

            // The length check gives no badge for strings shorter than five characters instead of
            // an index error. In the "10100" example position 4 is '0', so the badge is hidden.
            if (currentUnlockedData.Length >= 5 && currentUnlockedData[4] == '1')
            {
                empathyBadge.SetActive(true);
            }
            else
            {
                empathyBadge.SetActive(false);
            }
        }
        else
        {
            // Uncaptured monsters show all three buttons, disabled, and never show the badge.
            for (int i = 0; i < 3; i++)
            {
                purchaseButons[i].GetComponent<Button>().interactable = false;
                purchaseButons[i].SetActive(true);
            }
            empathyBadge.SetActive(false);
        }
    }

    /// <summary>
    /// Buys entry id, 0 to 2, for the selected monster. The key adds one, so id 1 reads the price
    /// economyKey_2. With enough currency, the price is deducted, position id of the unlock string
    /// becomes '1' and the button hides. With too little, nothing changes.
    /// </summary>
    public void BuyItem(int id)
    {
        var itemName = monsterData.economyKey + "_" + (id + 1);
        if (MonoSingleton<PlayerDataManager>.Instance.CurrencyAmount >= Economy.GetValueForKey(itemName))
        {
            MonoSingleton<PlayerDataManager>.Instance.CurrencyAmount -= Economy.GetValueForKey(itemName);
            // Strings are immutable, so the character is replaced through a StringBuilder and the
            // new string is written back into the dictionary.
            var currentUnlockedData = new System.Text.StringBuilder(MonoSingleton<PlayerDataManager>.Instance.CapturedMonsterBestiaryDict[monsterData]);
            currentUnlockedData[id] = '1';
            MonoSingleton<PlayerDataManager>.Instance.CapturedMonsterBestiaryDict[monsterData] = currentUnlockedData.ToString();

            purchaseButons[id].SetActive(false);
        }
    }

    /// <summary>
    /// Rechecks what the player can afford whenever currency changes. Each unbought entry's button
    /// is enabled only if its cached price is at most CurrencyAmount; for example, prices 50, 80
    /// and 120 with 100 coins enable the first two buttons.
    /// </summary>
    void HandleCurrencyUpdate(int currency)
    {
        if (available)
        {
            var currentUnlockedData = MonoSingleton<PlayerDataManager>.Instance.CapturedMonsterBestiaryDict[monsterData];
            for (int i = 0; i < 3; i++)
            {
                if (currentUnlockedData[i] != '1')
                {
                    if (priceArr[i] <= MonoSingleton<PlayerDataManager>.Instance.CurrencyAmount)
                    {
                        purchaseButons[i].GetComponent<Button>().interactable = true;
                    }
                    else
                    {
                        purchaseButons[i].GetComponent<Button>().interactable = false;
                    }
                    purchaseButons[i].SetActive(true);
                }
            }
        }
    }
}
