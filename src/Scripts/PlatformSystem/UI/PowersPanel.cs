/*
 * Runs the in-game panel for three consumable power-ups, with counts stored in PlayerDataManager.
 * On enable it reads the stored counts into the labels and the in-stock or gray colors, and it
 * subscribes to pause and back-to-platforming events. Buying spends currency and adds one product.
 * Activating consumes one, sets the matching active flag, hides the stock badge, starts a
 * coroutine that drains the fill image, and uses Invoke to call a Stop method after the same run
 * time. A separate coroutine slides the icon strip open or closed.
 */
using DG.Tweening;
using TelneRen.Utils;
using Gallanix.BattleSystem;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Gallanix.PlatformSystem
{
    public class PowersPanel : MonoSingleton<PowersPanel>
    {
        /// <summary>
        /// Level Chunks Ref
        /// </summary>
        [SerializeField] private LevelChunksManager _chunkManager;
        /// <summary>
        /// IconPanel Settings
        /// </summary>
        [SerializeField] private RectTransform _iconsPanelRect;
        /// <summary>
        /// Seconds the icon strip takes to slide; ChangePagesPanelPos divides frame time by it.
        /// </summary>
        [SerializeField] private float _showTime;
        /// <summary>
        /// True while the strip is shown, so each ChangeIconsPanelPos call slides the other way.
        /// </summary>
        private bool _iconsOpen;
        /// <summary>
        /// Pegasus
        /// </summary>
        private int _pPegasusAmount;
        [SerializeField] private ProductData _pPegasusProductData;
        [SerializeField] private Text _pPegasusAmountIndicator;
        [SerializeField] private Text _pPegasusPriceTag;
        [SerializeField] private Image _pPegasusAmountHolder;
        [SerializeField] private Image _pPegasusFill;
        /// <summary>
        /// Seconds Pegasus lasts; used both for the fill countdown and for the delayed StopPegasus
        /// call.
        /// </summary>
        [SerializeField] private float _pPegasusRunTime;
        [SerializeField] private int _pPegasusPrice;
        // Spine Unicorn.
        [SerializeField] private Spine.Unity.SkeletonDataAsset unicornSkeletonDataAsset;
        /// <summary>
        /// True from activation until StopPegasus, and blocks a second activation meanwhile.
        /// </summary>
        [HideInInspector] public bool pPegasusActive;


        /// <summary>
        /// Teleporter
        /// </summary>
        private int _pTeleporterAmount;
        [SerializeField] private ProductData _pTeleporterProductData;
        [SerializeField] private Text _pTeleporterAmountIndicator;
        [SerializeField] private Text _pTeleporterPriceTag;
        [SerializeField] private Image _pTeleporterAmountHolder;
        [SerializeField] private Image _pTeleporterFill;
        [SerializeField] private float _pTeleporterRunTime;
        [SerializeField] private int _pTeleporterPrice;
        [SerializeField] private Button _pteleporterButton;
        [HideInInspector] public bool pTeleporterActive;
        /// <summary>
        /// Emogi Mulltiplier
        /// </summary>
        private int _pEmojiMultiplierAmount;
        [SerializeField] private ProductData _pEmojiMultiplierProductData;
        [SerializeField] private Text _pEmojiMultiplierAmountIndicator;
        [SerializeField] private Text _pEmojiMultiplierPriceTag;
        [SerializeField] private Image _pEmojiMultiplierAmountHolder;
        [SerializeField] private Image _pEmojiMultiplierFill;
        [SerializeField] private float _pEmojiMultiplierRunTime;
        [SerializeField] private int _pEmojiMultiplierPrice;
        [HideInInspector] public bool pEmojiMultiplierActive;

        /// <summary>
        /// Captured once in Awake from the emoji holder's color and then used as the in-stock color
        /// for all three holders.
        /// </summary>
        private Color _stockColor;
        private Color _outStockColor = Color.gray;
        /// <summary>
        /// TopBar Pause Suff
        /// </summary>
        private TopBarPanel _topBarPanel;
        private CanvasGroup _myCanvasGroup;

        private GameManager _gameManagerObj;

        private GameManager GameManagerObj
        {
            get
            {
                // The lookup by tag is retried on every access until a GameManager is found, so a
                // missing object only costs repeated searches.
                if (_gameManagerObj == null)
                {
                    GameObject gmObj = GameObject.FindWithTag("GameManager");
                    if (gmObj != null)
                    {
                        _gameManagerObj = gmObj.GetComponent<GameManager>();
                    }
                }
                return _gameManagerObj;
            }
        }

        private Player cachedPlayer;

        private Player CachedPlayer
        {
            get
            {
                if (cachedPlayer == null)
                {
                    // Takes the first object tagged Player that has a Player component; tagged
                    // objects without one are skipped.
                    GameObject[] playerObj = GameObject.FindGameObjectsWithTag("Player");
                    for (int i = 0; i < playerObj.Length; i++)
                    {
                        Player pComp = playerObj[i].GetComponent<Player>();
                        if (pComp != null)
                        {
                            cachedPlayer = pComp;
                            break;
                        }
                    }
                }
                return cachedPlayer;
            }
        }
        #region Awake, Start, OnEnable, OnDisable

        private void Awake()
        {
            // Awake runs before OnEnable, so the holder's editor color is read here before
            // SetUpPanel can overwrite it with gray.
            _stockColor = _pEmojiMultiplierAmountHolder.color;
        }

        private void Start()
        {
            TeloporterButtonSetState();
            // Prices are fixed serialized values, so the tags are written once rather than on each
            // enable.
            _pPegasusPriceTag.text = "x " + _pPegasusPrice.ToString();
            _pTeleporterPriceTag.text = "x " + _pTeleporterPrice.ToString();
            _pEmojiMultiplierPriceTag.text = "x " + _pEmojiMultiplierPrice.ToString();
        }

        private void OnEnable()
        {
            // Counts are read again on every enable, so purchases or uses made while the panel was
            // disabled show up.
            SetUpPanel();

            if (GameManagerObj != null)
            {
                // The teleporter button is re-evaluated each time play returns to platforming,
                // since captures may have changed.
                GameManagerObj.OnBackToPlataforming += TeloporterButtonSetState;
            }

            if(_topBarPanel == null)
            {
                // Found lazily when it was not set, and reused by OnDisable to remove the same
                // handlers.
                _topBarPanel = FindObjectOfType<TopBarPanel>();
            }

            if(_topBarPanel != null)
            {
                _topBarPanel.OnShowPause += PauseOpen;
                _topBarPanel.OnHidePause += PauseClose;
            }
        }

        private void OnDisable()
        {
            if (GameManagerObj != null)
            {
                GameManagerObj.OnBackToPlataforming -= TeloporterButtonSetState;
            }

            if (_topBarPanel == null)
            {
                _topBarPanel = FindObjectOfType<TopBarPanel>();
            }

            if (_topBarPanel != null)
            {
                // Handlers are removed so a disabled panel no longer reacts to pause.
                _topBarPanel.OnShowPause -= PauseOpen;
                _topBarPanel.OnHidePause -= PauseClose;
            }
        }
        #endregion

        #region TopBar Pause Functions
        private void PauseOpen()
        {
            if(_myCanvasGroup == null)
            {
                _myCanvasGroup = GetComponent<CanvasGroup>();
            }

            if(_myCanvasGroup != null)
            {
                // Only alpha changes; the group's interactable and raycast settings are left as
                // they are.
                _myCanvasGroup.alpha = 0;
            }
        }

        private void PauseClose()
        {
            if (_myCanvasGroup == null)
            {
                _myCanvasGroup = GetComponent<CanvasGroup>();
            }

            if (_myCanvasGroup != null)
            {
                _myCanvasGroup.alpha = 1;
            }
        }
        #endregion

        /// <summary>
        /// Set Powers amount, stock color and amount indicators
        /// </summary>
        private void SetUpPanel()
        {
            //Get powers amount from save file
            _pPegasusAmount = PlayerDataManager.Instance.GetProductCount(_pPegasusProductData);
            // Each count is read from the save data, not kept in the panel between enables.
            _pTeleporterAmount = PlayerDataManager.Instance.GetProductCount(_pTeleporterProductData);
            _pEmojiMultiplierAmount = PlayerDataManager.Instance.GetProductCount(_pEmojiMultiplierProductData);
            //Set stock color depened on the amount left
            _pPegasusAmountHolder.color = _pPegasusAmount > 0 ? _stockColor : _outStockColor;
            // A zero count grays the holder; any positive count restores the color captured in
            // Awake.
            _pTeleporterAmountHolder.color = _pTeleporterAmount > 0 ? _stockColor : _outStockColor;
            _pEmojiMultiplierAmountHolder.color = _pEmojiMultiplierAmount > 0 ? _stockColor : _outStockColor;
            //Set active stock indicators
            _pPegasusAmountIndicator.text = "x" + _pPegasusAmount.ToString();
            _pTeleporterAmountIndicator.text = "x" + _pTeleporterAmount.ToString();
            _pEmojiMultiplierAmountIndicator.text = "x" + _pEmojiMultiplierAmount.ToString();
        }

        /// <summary>
        /// Change the icons powers panel position to start or close the buttons information
        /// </summary>
        public void ChangeIconsPanelPos()
        {
            // The coroutine is started by name, so it can be stopped by name; this stops a slide
            // already running before the opposite one starts.
            StopCoroutine("ChangePagesPanelPos");
            if (_iconsOpen)
            {
                //Hide icon button pannel
                _iconsOpen = false;
                // -217 is the anchored x of the closed position and 0 that of the open one.
                StartCoroutine("ChangePagesPanelPos", -217f);
            }
            else
            {
                //Show icon button panel
                _iconsOpen = true;
                StartCoroutine("ChangePagesPanelPos", 0.0f);
            }
        }

        /// <summary>
        /// Lerps between positions to start or close the buttons information
        /// </summary>
        /// <param name="targetPos"></param>
        /// <returns></returns>
        private IEnumerator ChangePagesPanelPos(float targetPos)
        {
            float step = 0.0f;
            // The slide starts from the current x, so reversing halfway continues smoothly from
            // where the strip is.
            float startPos = _iconsPanelRect.anchoredPosition.x;
            // Example: with _showTime 0.5 at 60 frames per second, step grows by about 0.033 a
            // frame and the loop ends after about 32 frames. Mathf.Lerp clamps step to 1, so the
            // overshoot past 1 just holds the target.
            while (step < 1.05f)
            {
                step += Time.deltaTime / _showTime;
                _iconsPanelRect.anchoredPosition = new Vector2(Mathf.Lerp(startPos, targetPos, step), _iconsPanelRect.anchoredPosition.y);
                yield return null;
            }
            yield return null;
        }

        /// <summary>
        /// Activate Pegasus
        /// </summary>
        public void ActivatePegasus()
        {
            // Only one Pegasus can run at a time, and the stored count must be positive.
            if (!pPegasusActive && PlayerDataManager.Instance.GetProductCount(_pPegasusProductData) > 0)
            {
                //Remove power up of the save progres 
                PlayerDataManager.Instance.RemoveProduct(_pPegasusProductData, 1);
                //Update amount left
                _pPegasusAmount = PlayerDataManager.Instance.GetProductCount(_pPegasusProductData);
                //Update stock color
                _pPegasusAmountHolder.color = _pPegasusAmount > 0 ? _stockColor : _outStockColor;
                //Update amount indicator
                _pPegasusAmountIndicator.text = "x" + _pPegasusAmount.ToString();
                // Set before the timers start, so further presses are ignored until StopPegasus
                // clears it.
                pPegasusActive = true;
                StartCoroutine(RunPowerUp(_pPegasusRunTime, _pPegasusFill));
                _pPegasusAmountHolder.gameObject.SetActive(false);
                CachedPlayer.TogglePegasus(true);
                // Invoke by name needs StopPegasus to keep this exact name; it fires after the run
                // time, like the fill countdown.
                Invoke("StopPegasus", _pPegasusRunTime);
            }
        }

        /// <summary>
        /// Stop Pegasus
        /// </summary>
        private void StopPegasus()
        {
            // Restores the badge and flag, empties the fill image, and turns the Pegasus state off
            // on the player.
            _pPegasusAmountHolder.gameObject.SetActive(true);
            pPegasusActive = false;
            _pPegasusFill.fillAmount = 0;
            CachedPlayer.TogglePegasus(false);
        }

        /// <summary>
        /// Buy Pegasus
        /// </summary>
        public void BuyPegasus()
        {
            // A balance exactly equal to the price is enough; a shorter balance changes nothing.
            if (PlayerDataManager.Instance.CurrencyAmount >= _pPegasusPrice)
            {
                PlayerDataManager.Instance.CurrencyAmount -= _pPegasusPrice;
                PlayerDataManager.Instance.AddProduct(_pPegasusProductData, 1);
                _pPegasusAmount = PlayerDataManager.Instance.GetProductCount(_pPegasusProductData);
                _pPegasusAmountHolder.color = _pPegasusAmount > 0 ? _stockColor : _outStockColor;
                _pPegasusAmountIndicator.text = "x" + _pPegasusAmount.ToString(); 
            }
        }

        /// <summary>
        /// Activate Teleporter
        /// </summary>
        public void ActivateTeleporter()
        {
            // Because && short-circuits, TeleportPlayer runs last, so a teleport happens only when
            // none is active and one is in stock; if it finds no destination, nothing is consumed.
            if (!pTeleporterActive && PlayerDataManager.Instance.GetProductCount(_pTeleporterProductData) > 0 && TeleportPlayer())
            {
                //Remove power up of the save progress 
                PlayerDataManager.Instance.RemoveProduct(_pTeleporterProductData, 1);
                //Update amount left
                _pTeleporterAmount = PlayerDataManager.Instance.GetProductCount(_pTeleporterProductData);
                //Update stock color
                _pTeleporterAmountHolder.color = _pTeleporterAmount > 0 ? _stockColor : _outStockColor;
                //Update amount indicator
                _pTeleporterAmountIndicator.text = "x" + _pTeleporterAmount.ToString();
                // The flag blocks another teleport until StopTeleporter runs after the run time.
                pTeleporterActive = true;
                StartCoroutine(RunPowerUp(_pTeleporterRunTime, _pTeleporterFill));
                _pTeleporterAmountHolder.gameObject.SetActive(false);
                Invoke("StopTeleporter", _pTeleporterRunTime);
            }
        }

        /// <summary>
        /// Teleports Player to a new location
        /// </summary>
        private bool TeleportPlayer()
        {
            // Collects one destination per eligible spawner and moves the player to a random one,
            // returning whether any was found.
            MonsterData monsterData;
            List<Transform> posList = new List<Transform>();
            //Get all the monsters among the level chunks
            for (int i = 0; i < _chunkManager.enemySpawners.Count; i++)
            {
                // A spawner's monster type is taken from the first of its enemy prefabs.
                monsterData = _chunkManager.enemySpawners[i].enemyPrefabs[0].GetComponent<PlaformingCharacter>().monsterData;
                // A spawner qualifies when it has spawned its enemy and that monster type is not
                // yet captured.
                if (_chunkManager.enemySpawners[i].enemySpawned && !PlayerDataManager.Instance.GetCapturedMonsters().Contains(monsterData))
                { 
                    //Get each transform position from the level
                    posList.Add(_chunkManager.enemySpawners[i].gallanixTeleport); 
                }
            }
            //Choose a new location from the transforms list
            if (posList.Count > 0) Player.Instance.MovePlayerToNewLocation(posList[UnityEngine.Random.Range(0, posList.Count)]);
            // Random.Range with int bounds excludes the upper bound; with 3 candidates it picks
            // index 0, 1 or 2.
            return posList.Count > 0;
        }

        /// <summary>
        /// Stop Teleporter
        /// </summary>
        private void StopTeleporter()
        {
            // Only the panel state resets here; the move itself already happened in
            // TeleportPlayer.
            _pTeleporterAmountHolder.gameObject.SetActive(true);
            pTeleporterActive = false;
            _pTeleporterFill.fillAmount = 0;    
        }

        /// <summary>
        /// Buy Teleporter
        /// </summary>
        public void BuyTeleporter()
        {
            // Same purchase rule as BuyPegasus: a balance equal to the price is enough.
            if (PlayerDataManager.Instance.CurrencyAmount >= _pTeleporterPrice)
            {
                PlayerDataManager.Instance.CurrencyAmount -= _pTeleporterPrice;
                PlayerDataManager.Instance.AddProduct(_pTeleporterProductData, 1);
                _pTeleporterAmount = PlayerDataManager.Instance.GetProductCount(_pTeleporterProductData);
                _pTeleporterAmountHolder.color = _pTeleporterAmount > 0 ? _stockColor : _outStockColor;
                _pTeleporterAmountIndicator.text = "x" + _pTeleporterAmount.ToString(); 
            }
        }

        /// <summary>
        /// Check if all monsters are captured and disable the button if so
        /// </summary>
        private void TeloporterButtonSetState()
        {
            // The button becomes interactable when at least one spawner's monster type is
            // uncaptured.
            MonsterData monsterRef;
            bool canTeleport = true;
            // With no spawners, canTeleport stays true and the button is disabled.
            if (_chunkManager.enemySpawners.Count > 0)
            {
                for (int i = 0; i < _chunkManager.enemySpawners.Count; i++)
                {
                    // Unlike TeleportPlayer, this check ignores whether the spawner has spawned
                    // its enemy.
                    monsterRef = _chunkManager.enemySpawners[i].enemyPrefabs[0].GetComponent<PlaformingCharacter>().monsterData;
                    if (!PlayerDataManager.Instance.GetCapturedMonsters().Contains(monsterRef))
                    {
                        canTeleport = false;
                    }
                }
            }            
            // Example: with three spawners and two of their types captured, canTeleport is false,
            // so the button is interactable.
            _pteleporterButton.interactable = canTeleport ? false : true;
            Debug.Log("Teleporter button state  " + _pteleporterButton.interactable);
        }

        /// <summary>
        /// Activate Doble Emojis to share
        /// </summary>
        public void ActivateEmojiMultiplier()
        {
            // Only one multiplier can run at a time, and the stored count must be positive.
            if (!pEmojiMultiplierActive && PlayerDataManager.Instance.GetProductCount(_pEmojiMultiplierProductData) > 0)
            {
                //Remove power up of the save progress 
                PlayerDataManager.Instance.RemoveProduct(_pEmojiMultiplierProductData, 1);
                //Update amount left
                _pEmojiMultiplierAmount = PlayerDataManager.Instance.GetProductCount(_pEmojiMultiplierProductData);
                //Update stock color
                _pEmojiMultiplierAmountHolder.color = _pEmojiMultiplierAmount > 0 ? _stockColor : _outStockColor;
                //Update amount indicator
                _pEmojiMultiplierAmountIndicator.text = "x" + _pEmojiMultiplierAmount.ToString();
                pEmojiMultiplierActive = true;
                StartCoroutine(RunPowerUp(_pEmojiMultiplierRunTime, _pEmojiMultiplierFill));
                _pEmojiMultiplierAmountHolder.gameObject.SetActive(false);
                // Invoke by name needs StopEmojiMultiplier to keep this exact name.
                Invoke("StopEmojiMultiplier", _pEmojiMultiplierRunTime);
            }
        }

        /// <summary>
        /// Stop Emoji Multiplier
        /// </summary>
        private void StopEmojiMultiplier()
        {
            // Brings the badge back and clears the flag so the multiplier can be activated again.
            _pEmojiMultiplierAmountHolder.gameObject.SetActive(true);
            pEmojiMultiplierActive = false;
            _pEmojiMultiplierFill.fillAmount = 0;
        }

        /// <summary>
        /// Buy Emoji Multiplier
        /// </summary>
        public void BuyEmojiMultiplier()
        {
            // Same purchase rule as the other Buy methods: the price is deducted before the
            // product is added.
            if (PlayerDataManager.Instance.CurrencyAmount >= _pEmojiMultiplierPrice)
            {
                PlayerDataManager.Instance.CurrencyAmount -= _pEmojiMultiplierPrice;
                PlayerDataManager.Instance.AddProduct(_pEmojiMultiplierProductData, 1);
                _pEmojiMultiplierAmount = PlayerDataManager.Instance.GetProductCount(_pEmojiMultiplierProductData);
                _pEmojiMultiplierAmountHolder.color = _pEmojiMultiplierAmount > 0 ? _stockColor : _outStockColor;
                _pEmojiMultiplierAmountIndicator.text = "x" + _pEmojiMultiplierAmount.ToString(); 
            }
        }

        /// <summary>
        /// Runs a powerUp during the pTime setting the fill image accordingly
        /// </summary>
        /// <param name="pTime"></param>
        /// <param name="fill"></param>
        /// <returns></returns>
        private IEnumerator RunPowerUp(float pTime, Image fill)
        {
            // The drain runs alongside the Invoke timer rather than being awaited; the Stop
            // methods set the fill to 0 at the end.
            float rTime = 0;
            float progres = 0;
            while (rTime <= pTime)
            {
                rTime += Time.deltaTime;
                // Example: with pTime 10, after 2.5 seconds the fill is 1 − 0.25 = 0.75.
                progres = 1 - (rTime / pTime);
                fill.fillAmount = progres;
                yield return null;
            }
        }
    }
}
