/*
 * Runs a turn-based emoji battle between the player and one monster, from the intro animation to a
 * won, lost or ran-away outcome. StartBattle resets all state and launches BattleCoroutine, which
 * alternates PlayerTurn (or PlayerTurnGallanixStarts) and EnemyTurn until one of the Trigger
 * methods sets battleFinished. Both sides keep newest-first move histories. The Check*MoveCategory
 * helpers read these histories to apply combo rules, modifiers, forced enemy moves and special win
 * or loss conditions. The player's choice arrives asynchronously through OnPlayerSelection, which
 * fills the shared selection field that the turn coroutines poll. Every move and the final outcome
 * are reported to the BattleLogger singleton.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using TelneRen.Utils;
using TelneRen.Pooling;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Gallanix.PlatformSystem;

namespace Gallanix.BattleSystem
{
    /// <summary>
    /// Main component of the battle system
    /// </summary>
    public class BattleManager : MonoBehaviour
    {

        public Enemy enemy;
        public Player player;
        public BattlePanel battlePanel;
        public AudioClip cageFallsSFX;
        public AudioClip battleLostSFX;
        /// <summary>
        /// Pool prefabs that AwardCoins and AwardIngredients spawn under the enemy area for the
        /// reward fly-out and fly-to-top-bar animation.
        /// </summary>
        public PooledObject uiCoin;
        public PooledObject uiIngredient;

        /// <summary>
        /// Coins granted each time the enemy plays an ASTONISHMENT move; AwardCoins turns 25 into
        /// 25 / 10 = 2 flying coin icons.
        /// </summary>
        private int astonishmentBitsAward = 25;
        /// <summary>
        /// Ingredients granted per ASTONISHMENT move, passed to AwardIngredients as the number of
        /// icons to spawn.
        /// </summary>
        private int astonishmentIngredientsAward = 1;
        /// <summary>
        /// Currency added at most once per battle when the player plays ENABLE twice in a row
        /// against a monster whose type isn't GOOD; goodMonsterEnableBitsAwarded guards the single
        /// payout.
        /// </summary>
        private int goodMonsterEnableBits = 5;
        /// <summary>
        /// Newest-first histories: each turn inserts at index 0, so index 0 is the latest move and
        /// index 1 the one before; every combo check depends on this order.
        /// </summary>
        private List<PlayerProductData> playerMoveHistory;
        private List<EnemyProductData> monsterMoveHistory;
        /// <summary>
        /// Move chosen in the current turn, shared by the selection callback, the turn coroutines
        /// and the logger; null means the player hasn't chosen yet.
        /// </summary>
        private ProductData selection;
        /// <summary>
        /// Extra text and final value passed to BattleLogger for the current move; each NORMAL turn
        /// starts them at "None" and -1, and those values stand when no rule changes them.
        /// </summary>
        private string loggerSpecialEffect;
        private int loggerFinalVal;
        private bool playerLost;
        private bool goodMonsterEnableBitsAwarded;
        /// <summary>
        /// Set by every Trigger method; BattleCoroutine checks it after each single turn to leave
        /// its loop.
        /// </summary>
        private bool battleFinished;
        private MonsterData refMonsterData;
        private PlataformerEnemySpawner refEnemySpawner;
        /// <summary>
        /// Current node of the decision tree used while a GALLANIX_STARTS monster plays
        /// player-first; StartBattle puts it at the root and PlayerTurnGallanixStarts steps one
        /// child per player turn.
        /// </summary>
        private DecisionTreeManager.TreeNode decisionTreeNode;
        /// <summary>
        /// Outcome flags read from a tree end node. They are set during the player's turn and acted
        /// on after the enemy's next displayed move, together with finalPlayerPoints and
        /// finalEnemyPoints.
        /// </summary>
        private bool forceNextEnemyRun;
        private bool winNextTurn;
        private bool loseNextTurn;
        /// <summary>
        /// Once true (set by a SWITCH_BAD end node), a player-first battle keeps its order but uses
        /// the regular PlayerTurn rules, and the enemy's Grow feedback and win animation follow the
        /// normal path.
        /// </summary>
        public bool ignoreGallanixStarts;
        private float finalPlayerPoints;
        private float finalEnemyPoints;

        /// <summary>
        /// Inspector switches that Update consumes on the next frame; each is cleared before its
        /// Trigger method runs, so it fires once.
        /// </summary>
        public bool triggerEnemyRan;
        public bool triggerWon;

        #region unity_callbacks
        private void Awake()
        {
            // The histories are created only here; Reset merely clears them, so Reset relies on
            // Awake having run first.
            playerMoveHistory = new List<PlayerProductData>();
            monsterMoveHistory = new List<EnemyProductData>();
        }

        private void Start()
        {
            // Selection arrives only through this event; the player turn coroutines wait frame by
            // frame until the handler makes selection non-null.
            battlePanel.emojiSelectionArea.OnPlayerEmojiSelected.AddListener(OnPlayerSelection);
        }

        private void Update()
        {
            if (triggerEnemyRan)
            {
                triggerEnemyRan = false;
                TriggerEnemyRanAway();
            }

            if (triggerWon)
            {
                triggerWon = false;
                TriggerBattleWon();
            }
        }
        #endregion

        /// <summary>
        /// Start a new battle against the selected monster
        /// </summary>
        /// <param name="monsterData"></param>
        /// <param name="enemySpawner"></param>
        public void StartBattle(MonsterData monsterData, PlataformerEnemySpawner enemySpawner, Sprite background = null, Sprite playerBase = null, Sprite enemyBase = null)
        {
            battlePanel.OverrideBackground(background, playerBase, enemyBase);

            refMonsterData = monsterData;
            refEnemySpawner = enemySpawner;

            // Stops any running battle coroutine and clears histories, statuses and outcome flags
            // before the new monster is applied.
            Reset();

            enemy.SetMonsterData(monsterData);

            // Each battle walks the decision tree from its root again; only
            // PlayerTurnGallanixStarts advances this node.
            decisionTreeNode = MonoSingleton<DecisionTreeManager>.Instance.DecisionTreeRoot;

            // The monster's energy becomes the player's target, which TriggerBattleWon later
            // writes into the player's energy.
            player.energyToWin = monsterData.energy;

            // The flow coroutine runs on this component, so a later Reset ends it through
            // StopAllCoroutines.
            StartCoroutine(BattleCoroutine(enemy));
            MonoSingleton<BattleLogger>.Instance.StartBattle(monsterData);
        }

        /// <summary>
        /// Full reset of the battle components
        /// </summary>
        public void Reset()
        {
            // This also halts pending AwardCoins and AwardIngredients coroutines started on this
            // component, so the parts of them not yet reached, including the currency grant, never
            // run.
            StopAllCoroutines();

            battlePanel.RevertBackground();

            battlePanel.ResetValues();

            player.ResetValues();
            enemy.ResetValues();

            playerMoveHistory.Clear();
            monsterMoveHistory.Clear();

            // battleFinished is not cleared here; BattleCoroutine sets it to false when a new flow
            // begins.
            goodMonsterEnableBitsAwarded = false;
            playerLost = false;
            forceNextEnemyRun = false;
            winNextTurn = false;
            loseNextTurn = false;
            ignoreGallanixStarts = false;
        }

        /// <summary>
        /// True only when the last battle ended through TriggerBattleLost; a player or enemy
        /// running away leaves it false.
        /// </summary>
        public bool GetPlayerLost()
        {
            return playerLost;
        }

        /// <summary>
        /// Main battle coroutine to control the battle flow sequence
        /// </summary>
        /// <param name="enemyToBattle"></param>
        /// <returns></returns>
        private IEnumerator BattleCoroutine(Enemy enemyToBattle)
        {
            battlePanel.PlayPlayerAnimation("Idle", true);
            battlePanel.PlayEnemyAnimation("Idle", true);

            battlePanel.StartBattle(enemyToBattle.monsterData);
            battleFinished = false;

            // Turns begin only after the intro animation coroutine completes and a further half
            // second has passed.
            yield return battlePanel.BattleIntroAnimationCoroutine();

            yield return new WaitForSeconds(0.5f);

            // One iteration is one full round. battleFinished is checked after every single turn,
            // so no turn runs once an outcome has been triggered.
            while (true)
            {
                // Monsters flagged gallanixStarts let the player act first in each round; all
                // others let the enemy act first.
                if (enemyToBattle.gallanixStarts)
                {
                    // After a SWITCH_BAD end node, the player still goes first but the ordinary
                    // PlayerTurn rules replace the decision-tree turn.
                    if (ignoreGallanixStarts == true)
                    {
                        yield return PlayerTurn(enemyToBattle);
                    }
                    else
                    {
                        yield return PlayerTurnGallanixStarts(enemyToBattle);
                    }

                    if (battleFinished)
                        break;

                    yield return EnemyTurn(enemyToBattle);

                    if (battleFinished)
                        break;
                }
                else
                {
                    yield return EnemyTurn(enemyToBattle);

                    if (battleFinished)
                        break;

                    yield return PlayerTurn(enemyToBattle);

                    if (battleFinished)
                        break;
                }

                // Clears the round's selection and advances the player's modifier track by one
                // round; the enemy's track is advanced at the end of EnemyTurn instead.
                selection = null;
                player.AdvanceModifierTrack(1);

                yield return null;
            }
        }

        private IEnumerator EnemyTurn(Enemy enemyToBattle)
        {
            // A status whose remaining turns have run out is removed first, with a 2 s pause, so a
            // freed enemy can act in this same turn.
            yield return CheckAndRemoveSpecialStatus(enemyToBattle);

            // Any other status skips the whole move, but selection is still cleared and the
            // enemy's modifier track still advances at the end.
            if (enemyToBattle.currentStatus == Character.Status.NORMAL)
            {
                loggerSpecialEffect = "None";
                loggerFinalVal = -1;
                // Before this pick, the player's turn may have called ForceNextMove,
                // ForceNextMoveCategory or UpgradeNextMove on this enemy.
                selection = enemyToBattle.GetNextProduct();
                Debug.Log("Selection: " + selection.ID);

                battlePanel.playerSpeechBubble.ResetValues();
                // Inserted at the front, so index 0 in the checks that follow refers to this move.
                monsterMoveHistory.Insert(0, selection as EnemyProductData);

                battlePanel.SayEmoji(false, selection);

                // GALLANIX_STARTS monsters react with emotion animations chosen by the move's CS_
                // category. Other monsters play Error for ASTONISHMENT and Attack for everything
                // else.
                if (enemyToBattle.monsterData.type == MonsterData.MonsterType.GALLANIX_STARTS)
                {
                    if (CheckEnemyMoveCategory(0, EnemyProductData.Category.CS_THANKS))
                        battlePanel.PlayEnemyAnimation("Thank", true);
                    else if (CheckEnemyMoveCategory(0, EnemyProductData.Category.CS_SAD))
                        battlePanel.PlayEnemyAnimation("Sad", true);
                    else if (CheckEnemyMoveCategory(0, EnemyProductData.Category.CS_CELEBRATE))
                        battlePanel.PlayEnemyAnimation("Celebrate", true);
                    else if (CheckEnemyMoveCategory(0, EnemyProductData.Category.CS_DOUBT) || CheckEnemyMoveCategory(0, EnemyProductData.Category.CS_MEH))
                        battlePanel.PlayEnemyAnimation("Doubt", true);
                }
                else if (CheckEnemyMoveCategory(0, EnemyProductData.Category.ASTONISHMENT))
                    battlePanel.PlayEnemyAnimation("Error", true);
                else
                    battlePanel.PlayEnemyAnimation("Attack", true);

                enemy.CachedAudioSource.Play(enemy.attackSFX);

                // Gives the emoji and animation 2 s before any outcome or energy change is
                // applied.
                yield return new WaitForSeconds(2f);


                // A tree end node reached on the player's previous turn sets both energy bars to
                // its stored points and then ends the battle, ahead of the normal move effects.
                // The outcome checks run in the order run, win, lose.
                if (forceNextEnemyRun || winNextTurn || loseNextTurn)
                {
                    enemyToBattle.SetEnergy(finalEnemyPoints);
                    player.SetEnergy(finalPlayerPoints);
                    yield return new WaitForSeconds(0.5f);
                }

                if (forceNextEnemyRun)
                {
                    TriggerEnemyRanAway();
                    yield break;
                }
                else if (winNextTurn)
                {
                    TriggerBattleWon();
                    yield break;
                }
                else if (loseNextTurn)
                {
                    TriggerBattleLost();
                    yield break;
                }


                // A RUN move ends the battle at once, before any astonishment reward or energy
                // change.
                if (CheckEnemyMoveCategory(0, EnemyProductData.Category.RUN))
                {
                    MonoSingleton<BattleLogger>.Instance.Log(enemy, selection, 0, "| Ran Away |");
                    TriggerEnemyRanAway();
                    yield break;
                }

                // ASTONISHMENT pays out through parallel coroutines, so the turn does not wait for
                // the coin and ingredient animations.
                if (CheckEnemyMoveCategory(0, EnemyProductData.Category.ASTONISHMENT))
                {
                    StartCoroutine(AwardCoins(astonishmentBitsAward));
                    StartCoroutine(AwardIngredients(astonishmentIngredientsAward));
                }

                // A HIDDEN player makes the enemy's move do nothing. PlayerTurn applies HIDDEN
                // with a count of 0, and CheckAndRemoveSpecialStatus lifts it at the start of the
                // player's next turn, so it covers the one enemy move in between.
                if (player.currentStatus != Character.Status.HIDDEN)
                {
                    float previousEnergy = enemyToBattle.GetCurrentEnergy();
                    // The enemy's own modifiers, including a tree override added in
                    // PlayerTurnGallanixStarts, shape the move value before it is added.
                    enemyToBattle.AddEnergy(enemyToBattle.ApplyModifiersToValue(selection.GetValue()));
                    battlePanel.enemyCharacterInfo.SetCharacterPower(enemyToBattle.GetEnergyProgress());

                    // The growth animation and sound play only when energy actually rose, and a
                    // drop plays Damage. For a gallanixStarts monster still on the tree, a rise
                    // plays nothing here.
                    if (enemyToBattle.GetCurrentEnergy() > previousEnergy)
                    {
                        if (!enemyToBattle.gallanixStarts || ignoreGallanixStarts == true)
                        {
                            battlePanel.PlayEnemyAnimation("Grow", true);
                            enemy.CachedAudioSource.Play(enemy.earnPointSFX);
                        }
                    }
                    else
                    {
                        battlePanel.PlayEnemyAnimation("Damage", true);
                    }
                }
                else
                {
                    loggerSpecialEffect = "| Player Hidden |";
                    loggerFinalVal = 0;

                    yield return new WaitForSeconds(0.25f);

                    // Sends the enemy's emoji toward the given offset and plays the player's evade
                    // sound; the bubble is returned one second later.
                    battlePanel.enemySpeechBubble.SendEmojiHiddenOpponent(new Vector2(-950, -550), 1);

                    player.CachedAudioSource.Play(player.evadeSFX);

                    yield return new WaitForSeconds(1f);

                    battlePanel.enemySpeechBubble.ReturnEmoji();
                }


                MonoSingleton<BattleLogger>.Instance.Log(enemy, selection, loggerFinalVal, loggerSpecialEffect);


                // The enemy reaching full energy ends the battle, but a GOOD monster runs away
                // instead of defeating the player.
                if (enemyToBattle.GetEnergyProgress() >= 1)
                {
                    if (enemyToBattle.monsterData.type == MonsterData.MonsterType.GOOD)
                    {
                        MonoSingleton<BattleLogger>.Instance.Log(enemy, selection, 0, "| Ran Away |");
                        TriggerEnemyRanAway();
                    }
                    else
                    {
                        TriggerBattleLost();
                    }
                    yield break;
                }
            }

            // Runs for both acting and skipped turns, so the enemy's modifier track advances once
            // per enemy turn either way.
            selection = null;
            enemyToBattle.AdvanceModifierTrack(1);
        }

        private IEnumerator PlayerTurn(Enemy enemyToBattle)
        {
            // Expired statuses come off first, so a player whose crying has run out can act in
            // this turn.
            yield return CheckAndRemoveSpecialStatus(player);

            if (player.currentStatus == Character.Status.NORMAL)
            {
                loggerSpecialEffect = "None";
                loggerFinalVal = -1;
                // The choices are rebuilt from the current inventory every turn because used
                // products are removed further down.
                battlePanel.emojiSelectionArea.UpdateEmojiDisplay(MonoSingleton<PlayerDataManager>.Instance.Products);
                battlePanel.emojiSelectionArea.EnableSelection();
                battlePanel.emojiSelectionArea.Show();

                // Clears any earlier value so that the wait only ends on a fresh OnPlayerSelection
                // call.
                selection = null;
                while (selection == null)
                    yield return null;

                battlePanel.emojiSelectionArea.DisableSelection();
                battlePanel.enemySpeechBubble.ResetValues();

                // Products marked infinite for this level are not consumed.
                if (!MonoSingleton<Gallanix.LabSystem.ProductManager>.Instance.IsProductInfiniteInLevel(selection))
                {
                    MonoSingleton<PlayerDataManager>.Instance.RemoveProduct(selection, 1);
                }
                battlePanel.SayEmoji(true, selection);
                // After the insert, index 0 is the move just chosen and indexes 1 and 2 are the
                // previous ones, which the combo checks read.
                playerMoveHistory.Insert(0, selection as PlayerProductData);

                battlePanel.PlayPlayerAnimation("Attack", true);
                player.CachedAudioSource.Play(player.attackSFX);

                // The selection area hides after 0.5 s, and effects apply after 2 s in total.
                yield return new WaitForSeconds(0.5f);

                battlePanel.emojiSelectionArea.Hide();

                yield return new WaitForSeconds(1.5f);

                // Outcome checks run before any energy change. Combos need enough history because
                // CheckPlayerMoveCategory returns false past the end, so three ENABLE moves in a
                // row need at least three player moves in this battle.
                if (CheckPlayerMoveCategory(0, PlayerProductData.Category.RUN))
                {
                    MonoSingleton<BattleLogger>.Instance.Log(player, selection, 0, "| Ran Away |");
                    TriggerPlayerRanAway();
                    yield break;
                }
                else if (enemyToBattle.monsterData.type == MonsterData.MonsterType.GOOD && CheckPlayerMoveCategory(0, PlayerProductData.Category.ENABLE) && CheckPlayerMoveCategory(1, PlayerProductData.Category.ENABLE) && CheckPlayerMoveCategory(2, PlayerProductData.Category.ENABLE))
                {
                    // Against a GOOD monster, three ENABLE moves in a row win outright.
                    MonoSingleton<BattleLogger>.Instance.Log(player, selection, -1, "| Special Win Condition: GoodMonster+Enablex3 |");
                    TriggerBattleWon();
                    yield break;
                }
                else if (enemyToBattle.monsterData.type != MonsterData.MonsterType.GOOD && enemyToBattle.monsterData.level <= 2 && CheckPlayerMoveCategory(0, PlayerProductData.Category.CRY) && CheckPlayerMoveCategory(1, PlayerProductData.Category.CRY))
                {
                    // Against a monster that isn't GOOD and has level 2 or lower, two CRY moves in
                    // a row lose outright.
                    MonoSingleton<BattleLogger>.Instance.Log(player, selection, -1, "| Special Lose Condition: MonsterLvl1or2+Cry+Cry |");
                    TriggerBattleLost();
                    yield break;
                }

                // Against GOOD monsters, the latest move's category zeroes or replaces its value
                // through modifiers added with a last argument of 1. Paralyze, Cry, Help and
                // Assertive multiply by 0, Verbal substitutes -20, and Enable substitutes 35. The
                // loggerFinalVal set here is overwritten by the computed value further down; only
                // the effect text survives.
                if (enemyToBattle.monsterData.type == MonsterData.MonsterType.GOOD)
                {
                    if (CheckPlayerMoveCategory(0, PlayerProductData.Category.PARALYZE) || CheckPlayerMoveCategory(0, PlayerProductData.Category.CRY) || CheckPlayerMoveCategory(0, PlayerProductData.Category.ASK_FOR_HELP) || CheckPlayerMoveCategory(0, PlayerProductData.Category.ASSERTIVE))
                    {
                        loggerFinalVal = 0;
                        loggerSpecialEffect = "| GoodMonster + [Paralyze|Cry|Help|Assert] -> 0 |";
                        player.AddModifier(new Modifier("GoodMnstrToZero", Modifier.ModifierType.Multiply, 0f, 1));
                    }
                    if (CheckPlayerMoveCategory(0, PlayerProductData.Category.VERBAL_ATTACK))
                    {
                        loggerFinalVal = -20;
                        loggerSpecialEffect = "| GoodMonster + VerbalAtk -> -20 |";
                        player.AddModifier(new Modifier("GoodMnstrVerbal", Modifier.ModifierType.Substitute, -20, 1));
                    }
                    if (CheckPlayerMoveCategory(0, PlayerProductData.Category.ENABLE))
                    {
                        loggerFinalVal = 35;
                        loggerSpecialEffect = "| GoodMonster + Enable -> 35 |";
                        player.AddModifier(new Modifier("GoodMnstrEnable", Modifier.ModifierType.Substitute, 35, 1));
                    }
                }
                else
                {
                    // The effect text is built by appending, since several of the rules that
                    // follow can apply to the same move.
                    loggerSpecialEffect = "";

                    // Both level formulas reduce to 0.4 + 0.2 × level: level 1 gives 0.6, level 3
                    // gives 1.0 and level 5 gives 1.4.
                    if (CheckPlayerMoveCategory(0, PlayerProductData.Category.PHYSICAL_ATTACK))
                    {
                        loggerSpecialEffect += "| Physical+MonsterLvl" + enemyToBattle.monsterData.level + " -> Mult:" + (0.6f + 0.2f * (enemyToBattle.monsterData.level - 1)) + " |";
                        player.AddModifier(new Modifier("PhyAtkLvl", Modifier.ModifierType.Multiply, 0.6f + 0.2f * (enemyToBattle.monsterData.level - 1), 1));
                    }
                    else if (CheckPlayerMoveCategory(0, PlayerProductData.Category.VERBAL_ATTACK))
                    {
                        loggerSpecialEffect += "| Verbal+MonsterLvl" + enemyToBattle.monsterData.level + " -> Mult:" + (1.4f - 0.2f * (5 - enemyToBattle.monsterData.level)) + " |";
                        player.AddModifier(new Modifier("VrbAtkLvl", Modifier.ModifierType.Multiply, 1.4f - 0.2f * (5 - enemyToBattle.monsterData.level), 1));
                    }

                    // When the enemy's latest move was ASTONISHMENT, a physical or verbal attack
                    // is also multiplied by 0 on top of its level multiplier. ENABLE is multiplied
                    // by -1, which flips its sign.
                    if (CheckEnemyMoveCategory(0, EnemyProductData.Category.ASTONISHMENT) && CheckPlayerMoveCategory(0, PlayerProductData.Category.PHYSICAL_ATTACK))
                    {
                        loggerSpecialEffect += "| Astonishment+PhysAtk -> 0 |";
                        player.AddModifier(new Modifier("AstonishmentPhysAtk", Modifier.ModifierType.Multiply, 0f, 1));
                    }

                    if (CheckEnemyMoveCategory(0, EnemyProductData.Category.ASTONISHMENT) && CheckPlayerMoveCategory(0, PlayerProductData.Category.VERBAL_ATTACK))
                    {
                        loggerSpecialEffect += "| Astonishment+VerbalAtk -> 0 |";
                        player.AddModifier(new Modifier("AstonishmentVerbalAtk", Modifier.ModifierType.Multiply, 0f, 1));
                    }

                    if (CheckEnemyMoveCategory(0, EnemyProductData.Category.ASTONISHMENT) && CheckPlayerMoveCategory(0, PlayerProductData.Category.ENABLE))
                    {
                        loggerSpecialEffect += "| Astonishment+Enable -> Positive |";
                        player.AddModifier(new Modifier("AstonishmentEnable", Modifier.ModifierType.Multiply, -1, 1));
                    }
                }

                // The logged value comes from the same modifier pass as the energy change,
                // truncated to int.
                loggerFinalVal = (int) player.ApplyModifiersToValue(selection.GetValue());

                float currentEnergyPrevVal = player.GetCurrentEnergy();
                player.AddEnergy(player.ApplyModifiersToValue(selection.GetValue()));
                // Grow and the earn sound play only when energy rose; a CRY move that didn't raise
                // energy plays no Damage animation.
                if (player.GetCurrentEnergy() > currentEnergyPrevVal)
                {
                    battlePanel.PlayPlayerAnimation("Grow", true);
                    player.CachedAudioSource.Play(player.earnPointSFX);
                }
                else if (!CheckPlayerMoveCategory(0, PlayerProductData.Category.CRY))
                    battlePanel.PlayPlayerAnimation("Damage", true);
                battlePanel.playerCharacterInfo.SetCharacterPower(player.GetEnergyProgress());


                // Statuses apply only against monsters that aren't GOOD. CRY sets CRYING with 1
                // turn, and HIDE sets HIDDEN with a count of 0. The 1 s pause runs whichever move
                // was played.
                if (enemyToBattle.monsterData.type != MonsterData.MonsterType.GOOD)
                {
                    if (CheckPlayerMoveCategory(0, PlayerProductData.Category.CRY))
                    {
                        player.ApplyStatus(Character.Status.CRYING, 1);
                        player.CachedAudioSource.Play(player.crySFX);
                    }
                    else if (CheckPlayerMoveCategory(0, PlayerProductData.Category.HIDE))
                    {
                        player.ApplyStatus(Character.Status.HIDDEN, 0);
                    }

                    yield return new WaitForSeconds(1f);
                }

                // Two ENABLE moves in a row pay goodMonsterEnableBits once per battle; the flag is
                // cleared by Reset.
                if (enemyToBattle.monsterData.type != MonsterData.MonsterType.GOOD && !goodMonsterEnableBitsAwarded && CheckPlayerMoveCategory(0, PlayerProductData.Category.ENABLE) && CheckPlayerMoveCategory(1, PlayerProductData.Category.ENABLE))
                {
                    goodMonsterEnableBitsAwarded = true;
                    MonoSingleton<PlayerDataManager>.Instance.CurrencyAmount += goodMonsterEnableBits;
                }

                MonoSingleton<BattleLogger>.Instance.Log(player, selection, loggerFinalVal, loggerSpecialEffect);

                // The win check follows the log, so the winning move is recorded before
                // TriggerBattleWon ends the battle.
                if (player.GetEnergyProgress() >= 1)
                {
                    TriggerBattleWon();
                    yield break;
                }

                // The player's recent moves can force or strengthen the enemy's next move. GOOD
                // monsters run after any physical attack, or after two verbal attacks in a row.
                if (enemyToBattle.monsterData.type == MonsterData.MonsterType.GOOD)
                {
                    if (CheckPlayerMoveCategory(0, PlayerProductData.Category.PHYSICAL_ATTACK))
                        enemyToBattle.ForceNextMove(SpecialEmoji.RUN);
                    else if (CheckPlayerMoveCategory(0, PlayerProductData.Category.VERBAL_ATTACK) && CheckPlayerMoveCategory(1, PlayerProductData.Category.VERBAL_ATTACK))
                        enemyToBattle.ForceNextMove(SpecialEmoji.RUN);
                }
                else
                {
                    // For other monsters, ASTONISHMENT is forced by Assertive right after
                    // Physical, by two Assertive moves, by two Help moves, or by Assertive and
                    // Help in either order. Three physical attacks in a row force RUN instead. The
                    // ASTONISHMENT pairs and the triple RUN never match the same move, since each
                    // requires a different category at index 0.
                    if (CheckPlayerMoveCategory(0, PlayerProductData.Category.ASSERTIVE) && CheckPlayerMoveCategory(1, PlayerProductData.Category.PHYSICAL_ATTACK))
                        enemyToBattle.ForceNextMove(SpecialEmoji.ASTONISHMENT);

                    if (CheckPlayerMoveCategory(0, PlayerProductData.Category.ASSERTIVE) && CheckPlayerMoveCategory(1, PlayerProductData.Category.ASSERTIVE))
                        enemyToBattle.ForceNextMove(SpecialEmoji.ASTONISHMENT);

                    if (CheckPlayerMoveCategory(0, PlayerProductData.Category.ASK_FOR_HELP) && CheckPlayerMoveCategory(1, PlayerProductData.Category.ASK_FOR_HELP))
                        enemyToBattle.ForceNextMove(SpecialEmoji.ASTONISHMENT);

                    if (CheckPlayerMoveCategory(0, PlayerProductData.Category.ASK_FOR_HELP) && CheckPlayerMoveCategory(1, PlayerProductData.Category.ASSERTIVE))
                        enemyToBattle.ForceNextMove(SpecialEmoji.ASTONISHMENT);

                    if (CheckPlayerMoveCategory(0, PlayerProductData.Category.ASSERTIVE) && CheckPlayerMoveCategory(1, PlayerProductData.Category.ASK_FOR_HELP))
                        enemyToBattle.ForceNextMove(SpecialEmoji.ASTONISHMENT);

                    if (CheckPlayerMoveCategory(0, PlayerProductData.Category.PHYSICAL_ATTACK) && CheckPlayerMoveCategory(1, PlayerProductData.Category.PHYSICAL_ATTACK) && CheckPlayerMoveCategory(2, PlayerProductData.Category.PHYSICAL_ATTACK))
                        enemyToBattle.ForceNextMove(SpecialEmoji.RUN);

                    // UpgradeNextMove(2) is called for Assertive against level 4 or higher, and
                    // for Enable, Cry or Paralyze at any level. Both can't match one move, because
                    // index 0 has a single category.
                    if (enemyToBattle.monsterData.level >= 4 && CheckPlayerMoveCategory(0, PlayerProductData.Category.ASSERTIVE))
                        enemyToBattle.UpgradeNextMove(2);

                    if (CheckPlayerMoveCategory(0, PlayerProductData.Category.ENABLE) || CheckPlayerMoveCategory(0, PlayerProductData.Category.CRY) || CheckPlayerMoveCategory(0, PlayerProductData.Category.PARALYZE))
                        enemyToBattle.UpgradeNextMove(2);
                }


            }
            else if (player.currentStatus == Character.Status.CRYING)
            {
                // While crying, the player's choice is skipped. The turn is logged as "Crying",
                // the shake effect and cry sound play, and the status track advances by one. Once
                // the count is 0 or less, CheckAndRemoveSpecialStatus lifts the status at the
                // start of a later turn.
                if (player.currentStatusRemainingTurns > 0)
                {
                    MonoSingleton<BattleLogger>.Instance.Log(player, null, 0, "Crying");
                    player.CryingShakeEffect();
                    player.AdvanceStatusTrack(1);

                    player.CachedAudioSource.Play(player.crySFX);
                }
                // The 2 s pause runs whether or not the count was still positive.
                yield return new WaitForSeconds(2f);

                battlePanel.enemySpeechBubble.ResetValues();
            }
        }

        private IEnumerator PlayerTurnGallanixStarts(Enemy enemyToBattle)
        {
            // Unlike PlayerTurn, the player always picks a move here; an active status is removed
            // only when it has expired and never skips the choice.
            yield return CheckAndRemoveSpecialStatus(player);

            battlePanel.emojiSelectionArea.UpdateEmojiDisplay(MonoSingleton<PlayerDataManager>.Instance.Products);
            battlePanel.emojiSelectionArea.EnableSelection();
            battlePanel.emojiSelectionArea.Show();

            selection = null;
            while (selection == null)
                yield return null;

            battlePanel.emojiSelectionArea.DisableSelection();
            battlePanel.enemySpeechBubble.ResetValues();

            if (!MonoSingleton<Gallanix.LabSystem.ProductManager>.Instance.IsProductInfiniteInLevel(selection))
            {
                MonoSingleton<PlayerDataManager>.Instance.RemoveProduct(selection, 1);
            }

            battlePanel.SayEmoji(true, selection);
            playerMoveHistory.Insert(0, selection as PlayerProductData);

            battlePanel.PlayPlayerAnimation("Attack", true);
            player.CachedAudioSource.Play(player.attackSFX);

            yield return new WaitForSeconds(0.5f);

            battlePanel.emojiSelectionArea.Hide();

            yield return new WaitForSeconds(1.5f);

            // RUN still ends the battle before the tree is consulted.
            if (CheckPlayerMoveCategory(0, PlayerProductData.Category.RUN))
            {
                MonoSingleton<BattleLogger>.Instance.Log(player, selection, 0, "| Ran Away |");
                TriggerPlayerRanAway();
                yield break;
            }
            else
            {
                // The tree is keyed by move category rather than product. ACC_SAL, DUD and EMP_LLO
                // use the combined child when the current node defines one, and ASE and AYU do the
                // same. Otherwise the exact category's child is taken.
                DecisionTreeManager.TreeNode.PlayerMoveCategory moveCategory = DecisionTreeManager.TreeNode.PlayerProductToMoveCategory(playerMoveHistory[0]);
                if (moveCategory == DecisionTreeManager.TreeNode.PlayerMoveCategory.ACC_SAL ||
                    moveCategory == DecisionTreeManager.TreeNode.PlayerMoveCategory.DUD ||
                    moveCategory == DecisionTreeManager.TreeNode.PlayerMoveCategory.EMP_LLO)
                {
                    if (decisionTreeNode.ChildNodes.ContainsKey(DecisionTreeManager.TreeNode.PlayerMoveCategory.ACC_SAL_DUD_EMP_LLO))
                        decisionTreeNode = decisionTreeNode.ChildNodes[DecisionTreeManager.TreeNode.PlayerMoveCategory.ACC_SAL_DUD_EMP_LLO];
                    else
                    {
                        Debug.Log("MoveCategory: " + moveCategory);
                        decisionTreeNode = decisionTreeNode.ChildNodes[moveCategory];
                    }
                }
                else if (moveCategory == DecisionTreeManager.TreeNode.PlayerMoveCategory.ASE ||
                        moveCategory == DecisionTreeManager.TreeNode.PlayerMoveCategory.AYU)
                {
                    if (decisionTreeNode.ChildNodes.ContainsKey(DecisionTreeManager.TreeNode.PlayerMoveCategory.ASE_AYU))
                        decisionTreeNode = decisionTreeNode.ChildNodes[DecisionTreeManager.TreeNode.PlayerMoveCategory.ASE_AYU];
                    else
                        decisionTreeNode = decisionTreeNode.ChildNodes[moveCategory];
                }
                else
                {
                    decisionTreeNode = decisionTreeNode.ChildNodes[moveCategory];
                }

                // Both sides get a Substitute modifier carrying the node's playerPoints and
                // enemyPoints. The player's value applies just below, and the enemy's applies in
                // its next move.
                player.AddModifier(new Modifier("GallanixStartsOverride", Modifier.ModifierType.Substitute, decisionTreeNode.playerPoints, 1));
                enemy.AddModifier(new Modifier("GallanixStartsOverride", Modifier.ModifierType.Substitute, decisionTreeNode.enemyPoints, 1));
            }

            // Get the multiplied value of the move by the modifier.
            loggerFinalVal = (int)player.ApplyModifiersToValue(selection.GetValue());
            float currentEnergyPrevVal = player.GetCurrentEnergy();
            player.AddEnergy(player.ApplyModifiersToValue(selection.GetValue()));
            if (player.GetCurrentEnergy() > currentEnergyPrevVal)
            {
                battlePanel.PlayPlayerAnimation("Grow", true);
                player.CachedAudioSource.Play(player.earnPointSFX);
            }
            else if (!CheckPlayerMoveCategory(0, PlayerProductData.Category.CRY))
                battlePanel.PlayPlayerAnimation("Damage", true);
            battlePanel.playerCharacterInfo.SetCharacterPower(player.GetEnergyProgress());

            MonoSingleton<BattleLogger>.Instance.Log(player, selection, loggerFinalVal, loggerSpecialEffect);

            // An end node's endConditions string is split on '-'. Piece 1 is the outcome keyword
            // (RUN, WIN, LOSE or SWITCH_BAD), and pieces 2 and 3, minus their first character, are
            // parsed as the enemy's and player's final points. RUN, WIN and LOSE take effect after
            // the enemy's next move in EnemyTurn.
            if (decisionTreeNode.endNode)
            {
                string[] res = decisionTreeNode.endConditions.Split('-');
                finalPlayerPoints = int.Parse(res[3].Substring(1));
                finalEnemyPoints = int.Parse(res[2].Substring(1));
                if (res[1] == "RUN") forceNextEnemyRun = true;
                if (res[1] == "WIN") winNextTurn = true;
                if (res[1] == "LOSE") loseNextTurn = true;
                // SWITCH_BAD moves later rounds onto PlayerTurn and clears the enemy's firstTurn
                // flag.
                if (res[1] == "SWITCH_BAD")
                {
                    ignoreGallanixStarts = true;
                    enemyToBattle.firstTurn = false;
                }
            }
            // Runs on every tree turn, end node or not, steering the enemy's next pick toward the
            // node's category.
            enemy.ForceNextMoveCategory(decisionTreeNode.enemyMoveCategory);
        }

        /// <summary>
        /// Removes a status only when its remaining turns are 0 or less, pausing 2 s afterwards. A
        /// NORMAL character or a status still running returns at once with no wait.
        /// </summary>
        private IEnumerator CheckAndRemoveSpecialStatus(Character character)
        {
            if (character.currentStatus != Character.Status.NORMAL)
            {
                if (character.currentStatusRemainingTurns <= 0)
                {
                    character.RemoveCurrentStatus();
                    yield return new WaitForSeconds(2f);
                }
            }
        }


        #region EVENT CALLBACKS
        /// <summary>
        /// Stores the chosen product; the waiting turn loop sees it on its next frame.
        /// </summary>
        public void OnPlayerSelection(ProductData productData)
        {
            selection = productData;
        }
        #endregion


        #region HELPER FUNCTIONS

        /// <summary>
        /// Looks back moveIndex moves in the newest-first history, where 0 is the latest move. An
        /// index past the end gives false instead of throwing; for example, with two moves
        /// recorded, index 2 gives false.
        /// </summary>
        private bool CheckPlayerMoveCategory(int moveIndex, PlayerProductData.Category category)
        {
            if (playerMoveHistory.Count == 0) return false;
            if (moveIndex > playerMoveHistory.Count - 1) return false;

            return playerMoveHistory[moveIndex].category == category;
        }

        /// <summary>
        /// Same look-up as CheckPlayerMoveCategory, but true when the move matches any of the given
        /// categories; an empty set gives false.
        /// </summary>
        private bool CheckPlayerMoveCategories(int moveIndex, params PlayerProductData.Category[] categories)
        {
            if (playerMoveHistory.Count == 0) return false;
            if (moveIndex > playerMoveHistory.Count - 1) return false;

            for (int i = 0; i < categories.Length; i++)
            {
                if (playerMoveHistory[moveIndex].category == categories[i])
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Enemy-side counterpart of CheckPlayerMoveCategory, reading monsterMoveHistory.
        /// </summary>
        private bool CheckEnemyMoveCategory(int moveIndex, EnemyProductData.Category category)
        {
            if (monsterMoveHistory.Count == 0) return false;
            if (moveIndex > monsterMoveHistory.Count - 1) return false;

            return monsterMoveHistory[moveIndex].category == category;
        }

        private void TriggerBattleWon()
        {
            // The player's energy is set to energyToWin, so a win forced by the tree or the
            // inspector switch also ends at the full value; in a tree win this overrides
            // finalPlayerPoints.
            player.SetEnergy(player.energyToWin);
            battleFinished = true;

            MonoSingleton<BattleLogger>.Instance.EndBattle(true);

            // A GALLANIX_STARTS monster still on the tree celebrates and a GOOD monster grows
            // rather than dying; after SWITCH_BAD, the scripted monster plays Death like the
            // others.
            if (refMonsterData.type == MonsterData.MonsterType.GALLANIX_STARTS && ignoreGallanixStarts == false)
                battlePanel.PlayEnemyAnimation("Celebrate", false, true);
            else if (refMonsterData.type == MonsterData.MonsterType.GOOD)
                battlePanel.PlayEnemyAnimation("Grow", false, true);
            else
                battlePanel.PlayEnemyAnimation("Death", false);

            battlePanel.PlayPlayerAnimation("Grow", true);

            battlePanel.StartBattleWon(refMonsterData);

            // Winning records the monster as captured in the player's data.
            MonoSingleton<PlayerDataManager>.Instance.AddCapturedMonster(refMonsterData);
        }

        private void TriggerBattleLost()
        {
            // Logged as a loss. playerLost stays true until the next Reset.
            battleFinished = true;

            MonoSingleton<BattleLogger>.Instance.EndBattle(false);

            battlePanel.StartBattleLost();

            battlePanel.PlayPlayerAnimation("Death", true);

            playerLost = true;
        }

        private void TriggerPlayerRanAway()
        {
            // Running away is logged as a non-win and leaves playerLost false.
            battleFinished = true;

            MonoSingleton<BattleLogger>.Instance.EndBattle(false);

            battlePanel.StartPlayerRanAway();
        }

        private void TriggerEnemyRanAway()
        {
            battleFinished = true;

            MonoSingleton<BattleLogger>.Instance.EndBattle(false);

            // Only GOOD monsters play Death when they run; the spawner reference is handed to the
            // panel for the ran-away sequence.
            if (refMonsterData.type == MonsterData.MonsterType.GOOD)
                battlePanel.PlayEnemyAnimation("Death", false);

            battlePanel.StartEnemyRanAway(refEnemySpawner);
        }

        private IEnumerator AwardCoins(int coinAward)
        {
            // The icon count is coinAward / 10, capped at 20, and an award of 0 or less becomes
            // 100. Awards from 1 to 9 give a count of 0, which also becomes 10 icons. With 25,
            // this gives 2 coins.
            if (coinAward <= 0)
                coinAward = 100;

            int coinCount = coinAward / 10 <= 20 ? coinAward / 10 : 20;
            if (coinCount <= 0)
                coinCount = 10;
            // Spaces the coins evenly around a circle; with 2 coins they sit at 0° and 180°. The x
            // and y offsets are scaled by separate random distances from 50 to 199.
            float angleSection = 360 / coinCount;
            List<RectTransform> rectTransforms = new List<RectTransform>();

            for (int i = 0; i < coinCount; i++)
            {
                // Coins are parented to the enemy area and start at its anchor origin with unit
                // scale.
                PooledObject coin = MonoSingleton<PoolManager>.Instance.SpawnAt(uiCoin, Vector3.zero, Quaternion.identity, battlePanel.enemyArea.transform, gameObject);
                coin.transform.localScale = Vector3.one;

                coin.GetComponent<RectTransform>().DOAnchorPos(new Vector3(Mathf.Cos(angleSection * i * Mathf.Deg2Rad) * Random.Range(50, 200), Mathf.Sin(angleSection * i * Mathf.Deg2Rad) * Random.Range(50, 200)), 1).SetEase(Ease.OutExpo);
                rectTransforms.Add(coin.GetComponent<RectTransform>());
            }

            yield return new WaitForSeconds(1f);

            // Looked up once per award. Without a top bar, the coins simply fade and despawn after
            // 1 s.
            TopBarPanel topBarPanel = FindObjectOfType<TopBarPanel>();
            foreach (RectTransform coin in rectTransforms)
            {
                if (topBarPanel != null)
                {
                    float rndWaitAmount = Random.Range(-0.2f, 0.2f);
                    // Each coin gets its own random offset of ±0.2 s on the fly, scale and fade
                    // tweens.
                    coin.GetComponent<RectTransform>().DOMove(topBarPanel.currencyIcon.transform.position, 1f + rndWaitAmount).SetEase(Ease.OutQuad);
                    coin.GetComponent<RectTransform>().DOScale(new Vector3(0.5f, 0.5f, 1), 1f + rndWaitAmount).SetEase(Ease.InOutExpo);
                    coin.GetComponent<Image>().DOFade(0f, 1f + rndWaitAmount).SetEase(Ease.InOutExpo);
                    coin.GetComponent<PooledObject>().Despawn(1f);
                }
                else
                {
                    coin.GetComponent<Image>().DOFade(0f, 1f);
                    coin.GetComponent<PooledObject>().Despawn(1f);
                }
            }

            yield return new WaitForSeconds(0.65f);

            // Currency is added 1.65 s after the award started, not on each coin's arrival.
            MonoSingleton<PlayerDataManager>.Instance.CurrencyAmount += coinAward;
        }

        private IEnumerator AwardIngredients(int awardIngredientCount)
        {
            // Works like AwardCoins, but each icon is sent in a random direction and carries a
            // random ingredient for the current level.
            float angleSection = 360 / awardIngredientCount;
            List<RectTransform> rectTransforms = new List<RectTransform>();

            int levelNumber = -1;
            // The level number is the scene name's part after its first '-'; for example, a scene
            // named Level-3 gives 3. Scenes whose names lack "Level-" fall back to level 1.
            if (SceneManager.GetActiveScene().name.Contains("Level-"))
            {
                levelNumber = int.Parse(SceneManager.GetActiveScene().name.Split('-')[1]);
            }

            for (int i = 0; i < awardIngredientCount; i++)
            {
                PooledObject ingredient = MonoSingleton<PoolManager>.Instance.SpawnAt(uiIngredient, Vector3.zero, Quaternion.identity, battlePanel.enemyArea.transform, gameObject);
                ingredient.transform.localScale = Vector3.one;
                if (levelNumber != -1)
                {
                    ingredient.GetComponent<UIIngredient>().SetIngredientData(MonoSingleton<Gallanix.LabSystem.IngredientManager>.Instance.GetRandomIngredientForLevel(levelNumber));
                }
                else
                {
                    ingredient.GetComponent<UIIngredient>().SetIngredientData(MonoSingleton<Gallanix.LabSystem.IngredientManager>.Instance.GetRandomIngredientForLevel(1));
                }

                ingredient.GetComponent<RectTransform>().DOAnchorPos(new Vector3(Mathf.Cos(Random.Range(0, 360) * Mathf.Deg2Rad) * Random.Range(50, 200), Mathf.Sin(Random.Range(0, 360) * Mathf.Deg2Rad) * Random.Range(50, 200)), 1).SetEase(Ease.OutExpo);
                rectTransforms.Add(ingredient.GetComponent<RectTransform>());
            }

            yield return new WaitForSeconds(1f);

            TopBarPanel topBarPanel = FindObjectOfType<TopBarPanel>();
            foreach (RectTransform ingredient in rectTransforms)
            {
                if (topBarPanel != null)
                {
                    float rndWaitAmount = Random.Range(-0.2f, 0.2f);
                    ingredient.GetComponent<RectTransform>().DOMove(topBarPanel.mixerIcon.transform.position, 1f + rndWaitAmount).SetEase(Ease.InOutExpo);
                    ingredient.GetComponent<RectTransform>().DOScale(new Vector3(0.5f, 0.5f, 1), 1f + rndWaitAmount).SetEase(Ease.InOutExpo);
                    ingredient.GetComponent<Image>().DOFade(0f, 1f + rndWaitAmount).SetEase(Ease.InOutExpo);
                    // The inventory add is scheduled at 0.8 s plus the offset, before the despawn
                    // at 1 s plus the same offset, so it runs while the icon is still spawned.
                    ingredient.GetComponent<UIIngredient>().AddToInventory(0.8f + rndWaitAmount);
                    ingredient.GetComponent<PooledObject>().Despawn(1f + rndWaitAmount);
                }
                else
                {
                    ingredient.GetComponent<Image>().DOFade(0f, 1f);
                    ingredient.GetComponent<UIIngredient>().AddToInventory(0.8f);
                    ingredient.GetComponent<PooledObject>().Despawn(1f);
                }
            }
        }
        #endregion
    }

}
