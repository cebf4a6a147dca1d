/*
 * Tracks how many of a set of wall-indicator monsters the player has captured, shows one of three
 * feedback texts on a TextMesh, and slides a door upward once enough are captured. Awake copies
 * each indicator's MonsterData into a local list. Start and every OnBackToPlataforming event from
 * the GameManager refresh the text. CheckIfDoorCanOpen, called from outside, counts captures
 * against the player's captured list and starts the opening coroutine at most once.
 */
using TelneRen.Utils;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Gallanix.BattleSystem
{
    public class LevelEndDoor : MonoBehaviour
    {
        [SerializeField] private int _monstersToOpen;
        [SerializeField] private Transform _door;

        // READ TEXT
        [SerializeField] private TextMesh _feedbackText;
        [TextArea]
        [SerializeField] private string _notEnoughMonsterts;
        [TextArea]
        [SerializeField] private string _enoughMonsterts;
        [TextArea]
        [SerializeField] private string _allMonsterts;

        [SerializeField] private List<WallMonsterIndicator> _monsters;
        /// <summary>
        /// Filled in Awake from _monsters, so every later check compares MonsterData entries
        /// against the player's captured list.
        /// </summary>
        private List<MonsterData> _monstersData;

        /// <summary>
        /// Set when opening starts and never cleared, so the door opens at most once per instance.
        /// </summary>
        private bool _open;

        private GameManager _gameManagerObj;

        /// <summary>
        /// Looks up the object tagged GameManager on first use and caches its component; if none is
        /// found it returns null and searches again on the next access.
        /// </summary>
        GameManager GameManagerObj
        {
            get
            {
                if (_gameManagerObj == null)
                {
                    var go = GameObject.FindWithTag("GameManager");
                    if (go != null)
                    {
                        _gameManagerObj = go.GetComponent<GameManager>();
                    }
                }
                return _gameManagerObj;
            }
        }

        private void Awake()
        {
            _monstersData = new List<MonsterData>();
            foreach (WallMonsterIndicator wall in _monsters)
            {
                _monstersData.Add(wall._monsterData);
            }
        }
        private void Start()
        {
            DoorFeedbackText();
        }

        /// <summary>
        /// If no GameManager exists at enable time, no subscription is made and the text is only
        /// set once, in Start.
        /// </summary>
        private void OnEnable()
        {
            if (GameManagerObj != null)
            {
                GameManagerObj.OnBackToPlataforming += DoorFeedbackText;
            }
        }

        private void OnDisable()
        {
            if (GameManagerObj != null)
            {
                GameManagerObj.OnBackToPlataforming -= DoorFeedbackText;
            }
        }


        /// <summary>
        /// Counts required monsters found in the captured list. For example, with _monstersToOpen 3
        /// and two of four captured nothing happens; after a third capture the next call opens the
        /// door.
        /// </summary>
        public void CheckIfDoorCanOpen()
        {
            int currMonsters = 0;

            foreach (MonsterData monster in _monstersData)
            {
                if (PlayerDataManager.Instance.GetCapturedMonsters().Contains(monster))
                {
                    currMonsters++;
                }
            }


            if (currMonsters >= _monstersToOpen && _open == false)
            {
                _open = true;
                // Started by its string name, so renaming OpenDoor stops this call from finding it
                // without a compile error.
                StartCoroutine("OpenDoor");
            }
        }
        /// <summary>
        /// Raises the door 8 units over 2 seconds: the Lerp factor is _time * 0.5, which reaches 1
        /// at 2 seconds, and Lerp clamps any overshoot on the last frame.
        /// </summary>
        private IEnumerator OpenDoor()
        {
            float _time = 0;
            var _start = _door.position;
            var _destination = _start + Vector3.up * 8;

            while (_time < 2f)
            {
                _time += Time.deltaTime;
                _door.position = Vector3.Lerp(_start, _destination, _time * 0.5f);
                yield return null;
            }
        }

        private void DoorFeedbackText()
        {
            // FindAll with Contains as the predicate keeps only captured monsters, so its Count is
            // the number captured.
            if (_monstersData.FindAll(MonoSingleton<PlayerDataManager>.Instance.GetCapturedMonsters().Contains).Count >= _monstersToOpen)
            {
                _feedbackText.text = _enoughMonsterts;
            }
            else
            {
                _feedbackText.text = _notEnoughMonsterts;
            }

            // Runs after the enough/not-enough choice so the all-captured text overrides it; with
            // an empty monster list endGame stays true.
            bool endGame = true;
            foreach (MonsterData monster in _monstersData)
            {
                if (!PlayerDataManager.Instance.GetCapturedMonsters().Contains(monster))
                {
                    endGame = false;
                }
            }

            if (endGame)
            {
                _feedbackText.text = _allMonsterts;
            }

        }
    }
}
