/*
 * Keeps the catalogue of monster assets loaded from the Resources "Monsters" folder and answers
 * lookups by ID, type, level, bestiary page and random pick. LoadAllMonsters fills every index in
 * one pass. Init runs it once, while MonsterDict and GetAvailableMonsters run it lazily if called
 * before loading. GetMonstersOfType, GetRandomMonster, GetRandomUniqueMonster and the page and
 * level queries read the indexes directly, so loading must have happened before they are called.
 * The instance is kept alive across scene loads.
 */
using TelneRen.Utils;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Gallanix.BattleSystem
{
    public class MonsterManager : MonoSingleton<MonsterManager>
    {
        /// <summary>
        /// Holds only monsters that are not disabled; the random, page and level queries all draw
        /// from this list.
        /// </summary>
        private List<MonsterData> availableMonsters;
        private List<MonsterData> ignoredMonsters;

        private List<MonsterData> monsterDataList;

        /// <summary>
        /// Unlike availableMonsters, this index also includes disabled monsters.
        /// </summary>
        private Dictionary<MonsterData.MonsterType, List<MonsterData>> monstersByTypeDict;
        private Dictionary<string, MonsterData> _monsterDict;

        /// <summary>
        /// Created from availableMonsters.Count, after the load loop has filled that list.
        /// </summary>
        private UniqueRandomSequence monsterIndexSequence;

        private bool monstersLoaded = false;

        public Dictionary<string, MonsterData> MonsterDict
        {
            get
            {
                // Loading lazily lets lookups by ID work even before Init has run.
                if(_monsterDict == null)
                {
                    LoadAllMonsters();
                }
                return _monsterDict;
            }
        }

        public override void Init()
        {
            base.Init();

            if (!monstersLoaded)
            {
                LoadAllMonsters();
            }

            DontDestroyOnLoad(gameObject);
        }

        private void LoadAllMonsters()
        {
            // An existing dictionary is reused rather than replaced.
            if (_monsterDict == null)
            {
                _monsterDict = new Dictionary<string, MonsterData>();
            }

            monsterDataList = new List<MonsterData>();
            monsterDataList.AddRange(Resources.LoadAll<MonsterData>("Monsters"));

            availableMonsters = new List<MonsterData>();
            monstersByTypeDict = new Dictionary<MonsterData.MonsterType, List<MonsterData>>();

            MonsterData monsterData;
            for (int i = 0; i < monsterDataList.Count; i++)
            {
                monsterData = monsterDataList[i];
                // When two assets share an ID, the later one is skipped entirely and appears in no
                // index at all.
                if (_monsterDict.ContainsKey(monsterData.ID))
                {
                    Debug.LogWarning("Monster dictionary already contains: " + monsterData.ID);
                    continue;
                }
                if (!monstersByTypeDict.ContainsKey(monsterData.type))
                {
                    monstersByTypeDict.Add(monsterData.type, new List<MonsterData>());
                }
                // Prevents the same asset from being listed twice under its type.
                if (!monstersByTypeDict[monsterData.type].Contains(monsterData))
                {
                    monstersByTypeDict[monsterData.type].Add(monsterData);
                }
                // Disabled monsters can still be found by ID and by type, but never appear in
                // random, page or level results.
                if (!monsterData.disabled)
                {
                    availableMonsters.Add(monsterData);
                }

                _monsterDict.Add(monsterData.ID, monsterData);
            }

            monsterIndexSequence = new UniqueRandomSequence(availableMonsters.Count);

            monstersLoaded = true;
        }

        public List<MonsterData> GetAvailableMonsters()
        {
            if (availableMonsters == null)
            {
                LoadAllMonsters();
            }

            return availableMonsters;
        }

        public List<MonsterData> GetMonstersOfType(MonsterData.MonsterType type)
        {
            // The dictionary indexer throws KeyNotFoundException for a type with no loaded
            // monster, and this method also needs a prior load.
            return monstersByTypeDict[type];
        }

        public MonsterData GetRandomMonster()
        {
            // The integer overload of Range excludes its maximum, so every index from 0 to Count-1
            // can be picked; an empty list throws.
            return availableMonsters[UnityEngine.Random.Range(0, availableMonsters.Count)];
        }

        public MonsterData GetMonsterFromId(string monsterId)
        {
            // Reads through the lazy MonsterDict property and returns null for an unknown ID
            // instead of throwing.
            if (MonsterDict.ContainsKey(monsterId))
            {
                return MonsterDict[monsterId];
            }
            return null;
        }

        public MonsterData GetRandomUniqueMonster()
        {
            // The index comes from monsterIndexSequence, which was sized to the count of
            // availableMonsters.
            return availableMonsters[monsterIndexSequence.NextValue];
        }

        public List<MonsterData> GetMonstersByBestiaryPage(int page)
        {
            List<MonsterData> monsters = new List<MonsterData>();
            for(int i = 0; i < availableMonsters.Count; i++)
            {
                // Linear scan that returns a new list on each call; the list is empty when no page
                // matches.
                if (availableMonsters[i].bestiaryPage == page)
                {
                    monsters.Add(availableMonsters[i]);
                }
            }

            return monsters;
        }

        public List<MonsterData> GetLevelMonsters(int level)
        {
            List<MonsterData> monsters = new List<MonsterData>();
            for (int i = 0; i < availableMonsters.Count; i++)
            {
                // Same linear scan as the page query, matching on exact level.
                if (availableMonsters[i].level == level)
                {
                    monsters.Add(availableMonsters[i]);
                }
            }

            return monsters;
        }
    }
}
