/*
 * Tints its sprite to show whether the player has captured the assigned monster: white when
 * captured, near-black otherwise. It checks once in Start, then repeats every 18 seconds.
 */
using UnityEngine;

using TelneRen.Utils;

namespace Gallanix.BattleSystem
{
    public class WallMonsterIndicator : MonoBehaviour
    {
        /// <summary>
        /// Public so LevelEndDoor can read it in its Awake.
        /// </summary>
        public MonsterData _monsterData;

        private SpriteRenderer _sprite;
        private GameManager _gameManagerObj;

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

        private void Start()
        {
            _sprite = GetComponent<SpriteRenderer>();
            CheckMonsterState();

            // Both bounds are ints, so the first repeat comes after 0 to 4 whole seconds,
            // spreading indicators apart in time.
            InvokeRepeating("CheckMonsterState", Random.Range(0, 5), 18);
        }

        private void CheckMonsterState()
        {
            if (MonoSingleton<PlayerDataManager>.Instance.GetCapturedMonsters().Contains(_monsterData))
            {
                _sprite.color = Color.white;
            }
            else
            {
                _sprite.color = new Color(0.1f, 0.1f, 0.1f, 255);
            }
        }
    }

}
