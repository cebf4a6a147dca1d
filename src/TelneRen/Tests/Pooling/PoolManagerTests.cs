/*
 * Tests for the shared PoolManager, reached through PoolManager.Instance. Init builds a manager
 * object, registers pools for two PooledObject prefabs, and makes an empty GameObject to act as
 * spawner and parent. Before each test, DespawnAll returns every spawned instance, so each test
 * starts with no instances active. The tests check that repeated pool creation works, that Spawn
 * and SpawnAt return instances (or null for a null prefab) and pass on spawner, position, rotation
 * and parent, and that DespawnList and DespawnAll deactivate instances.
 */
using System.Collections.Generic;
using TelneRen.Pooling;
using TelneRen.Utils;
using NUnit.Framework;
using UnityEngine;
using NUnit_Assert = NUnit.Framework.Assert;
using UnityEngine.TestTools;

namespace TelneRen.Tests.Pooling
{
    [TestFixture]
    [TestOf(typeof(PoolManager))]
    [Author("Sample Developer", "developer@studio.example")]
    public class PoolManagerTests
    {
        /// <summary>
        /// Kept only so CleanUp can destroy its GameObject; every test reaches the manager through
        /// PoolManager.Instance instead.
        /// </summary>
        PoolManager poolManager;

        /// <summary>
        /// Two prefabs registered in Init, one with an instanceCount of 20 and one with 10.
        /// </summary>
        PooledObject poolManaged;
        PooledObject poolManaged2;
        GameObject spawnerTest;

        PooledObject _nullPoolManaged;

        /// <summary>
        /// Always returns null, giving the null-prefab tests a typed null PooledObject to pass to
        /// Spawn and SpawnAt.
        /// </summary>
        public PooledObject NullPoolManaged { get { return null; } }

        [OneTimeSetUp]
        public void Init()
        {
            // set up the PoolManager
            var go = new GameObject("PoolManager");
            // The manager component is added before the first CreatePoolForPrefab call below goes
            // through PoolManager.Instance.
            poolManager = go.AddComponent<PoolManager>();

            // create a PoolManaged
            go = new GameObject("PoolManaged");
            poolManaged = go.AddComponent<PooledObject>();
            // Set before CreatePoolForPrefab is called for this prefab on the next line.
            poolManaged.instanceCount = 20;
            PoolManager.Instance.CreatePoolForPrefab(poolManaged);

            // create a second test PoolManaged
            go = new GameObject("PoolManaged2");
            poolManaged2 = go.AddComponent<PooledObject>();
            poolManaged2.instanceCount = 10;
            PoolManager.Instance.CreatePoolForPrefab(poolManaged2);

            // create a spawner test
            spawnerTest = new GameObject("SpawnerTest");
        }

        [SetUp]
        public void Reset()
        {
            // Runs before every test, so instances spawned by earlier tests are despawned and
            // their active state cannot leak into the next test's assertions.
            PoolManager.Instance.DespawnAll();
        }

        [OneTimeTearDown]
        public void CleanUp()
        {
            Object.DestroyImmediate(poolManager.gameObject);
            Object.DestroyImmediate(poolManaged.gameObject);
            Object.DestroyImmediate(poolManaged2.gameObject);
            Object.DestroyImmediate(spawnerTest);
        }

        [Test]
        [Order(1)]
        public void PoolManager_PoolIsCreatedSuccesfully()
        {
            // poolManaged2 was already registered in Init, so this checks that a repeat
            // registration still returns a pool.
            var pool = PoolManager.Instance.CreatePoolForPrefab(poolManaged2);
            NUnit_Assert.That(pool, Is.Not.Null);
        }

        [Test]
        [Order(1)]
        public void PoolManager_SeveralPoolCreationCallsWorkCorrectly()
        {
            // Five registrations of the same prefab in a row must not throw.
            NUnit_Assert.DoesNotThrow(() =>
            {
                PoolManager.Instance.CreatePoolForPrefab(poolManaged);
                PoolManager.Instance.CreatePoolForPrefab(poolManaged);
                PoolManager.Instance.CreatePoolForPrefab(poolManaged);
                PoolManager.Instance.CreatePoolForPrefab(poolManaged);
                PoolManager.Instance.CreatePoolForPrefab(poolManaged);
            });
        }

        [Test]
        [Order(1)]
        public void PoolManager_Spawn_SpawnsPoolmanaged()
        {
            var spawned = PoolManager.Instance.Spawn(poolManaged, null);
            NUnit_Assert.That(spawned, Is.Not.Null);
        }

        [Test]
        [Order(1)]
        public void PoolManager_Spawn_NullPrefabReturnsNull()
        {
            var spawned = PoolManager.Instance.Spawn(NullPoolManaged, null);
            NUnit_Assert.That(spawned, Is.Null);
        }

        [Test]
        [Order(1)]
        public void PoolManager_Spawn_PassesSpawnerCorrectly()
        {
            var spawned = PoolManager.Instance.Spawn(poolManaged, spawnerTest);
            NUnit_Assert.That(spawned.spawner, Is.EqualTo(spawnerTest));
        }

        [Test]
        [Order(1)]
        public void PoolManager_SpawnAt_SpawnsPoolmanaged()
        {
            var spawned = PoolManager.Instance.SpawnAt(poolManaged, Vector3.zero, Quaternion.identity, null, null);
            NUnit_Assert.That(spawned, Is.Not.Null);
        }

        [Test]
        [Order(1)]
        public void PoolManager_SpawnAt_NullPrefabReturnsNull()
        {
            var spawned = PoolManager.Instance.SpawnAt(NullPoolManaged, Vector3.zero, Quaternion.identity, null, null);
            NUnit_Assert.That(spawned, Is.Null);
        }

        [Test]
        [Order(1)]
        public void PoolManager_SpawnAt_PassesSpawnerCorrectly()
        {
            var spawned = PoolManager.Instance.SpawnAt(poolManaged, Vector3.zero, Quaternion.identity, null, spawnerTest);
            NUnit_Assert.That(spawned.spawner, Is.EqualTo(spawnerTest));
        }

        [Test]
        [Order(1)]
        public void PoolManager_SpawnAt_PositionRotationParentPassedCorrectly()
        {
            // spawnerTest is a new GameObject at the origin with identity rotation, so the world
            // position and rotation of a child should equal the values passed here.
            var spawned = PoolManager.Instance.SpawnAt(poolManaged, new Vector3(1, 2, 3), Quaternion.Euler(0, 10, 20), spawnerTest.transform, null);

            NUnit_Assert.That(spawned.transform.position, Is.EqualTo(new Vector3(1, 2, 3)));
            NUnit_Assert.That(spawned.transform.rotation, Is.EqualTo(Quaternion.Euler(0, 10, 20)));
            NUnit_Assert.That(spawned.transform.parent, Is.EqualTo(spawnerTest.transform));
        }

        /// <summary>
        /// Order 9 and 10 make these tests run after the Order(1) tests.
        /// </summary>
        [Test]
        [Order(9)]
        public void PoolManager_DespawnList()
        {
            var listSpawn = new List<PooledObject>();
            // Spawns 10 instances from the prefab registered with an instanceCount of 20.
            for (int i = 0; i < 10; i++)
                listSpawn.Add(PoolManager.Instance.Spawn(poolManaged, null));

            // GetRange(0, 5) passes a new list holding entries 0 to 4, so those five should be
            // inactive afterwards while entries 5 to 9 stay active.
            PoolManager.Instance.DespawnList(listSpawn.GetRange(0, 5));

            for (int i = 0; i < 5; i++)
                NUnit_Assert.That(listSpawn[i].gameObject.activeInHierarchy, Is.False);
            for (int i = 5; i < 10; i++)
                NUnit_Assert.That(listSpawn[i].gameObject.activeInHierarchy, Is.True);
        }

        [Test]
        [Order(10)]
        public void PoolManager_DespawnAll()
        {
            var listSpawn = new List<PooledObject>();
            for (int i = 0; i < 10; i++)
                listSpawn.Add(PoolManager.Instance.Spawn(poolManaged, null));

            // Unlike DespawnList, no list is passed; all 10 instances spawned here are expected to
            // be inactive afterwards.
            PoolManager.Instance.DespawnAll();
            for (int i = 0; i < 10; i++)
                NUnit_Assert.That(listSpawn[i].gameObject.activeInHierarchy, Is.False);
        }
    }
}
