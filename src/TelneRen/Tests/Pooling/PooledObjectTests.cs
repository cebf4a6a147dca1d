/*
 * Tests that PooledObject raises its OnInstantiate, OnSpawn and OnDespawn events and that spawning
 * and despawning change the object's active state. Init adds a PoolTester to the prefab object,
 * and it subscribes to those events and records each firing in a public flag. Each test spawns
 * from a pool of five, reads the flags through GetComponent<PoolTester> on the returned instance,
 * and checks the result. No per-test setup runs, so instances spawned by one test stay spawned
 * until CleanUp despawns everything.
 */
using TelneRen.Pooling;
using TelneRen.Utils;
using NUnit.Framework;
using UnityEngine;
using NUnit_Assert = NUnit.Framework.Assert;
using UnityEngine.TestTools;

namespace TelneRen.Tests.Pooling
{
    [TestFixture]
    [TestOf(typeof(PooledObject))]
    [Author("Sample Developer", "developer@studio.example")]
    public class PooledObjectTests
    {
        private PooledObject pooledObj;

        [OneTimeSetUp]
        public void Init()
        {
            var newPooledObj = new GameObject("PooledObj");
            pooledObj = newPooledObj.AddComponent<PooledObject>();
            // A pool of five instances is shared by every test in this fixture.
            pooledObj.instanceCount = 5;

            // need a tester to hook and track PooledObject states
            var tester = newPooledObj.AddComponent<PoolTester>();

            // set up the pools
            PoolManager.Instance.CreatePoolForPrefab(pooledObj);
        }

        [OneTimeTearDown]
        public void CleanUp()
        {
            // Only despawns; the prefab object created in Init is left in place.
            PoolManager.Instance.DespawnAll();
        }

        [Test]
        public void PoolManager_OnInstantiateCalled()
        {
            var spawned = PoolManager.Instance.Spawn(pooledObj, null);
            var _poolTester = spawned.GetComponent<PoolTester>();

            NUnit_Assert.That(_poolTester.instantiateCalled, Is.True);
        }

        [Test]
        public void PoolManager_OnSpawnCalled()
        {
            var spawned = PoolManager.Instance.Spawn(pooledObj, null);
            var _poolTester = spawned.GetComponent<PoolTester>();

            NUnit_Assert.That(_poolTester.spawnCalled, Is.True);
            NUnit_Assert.That(_poolTester.despawnCalled, Is.False);
        }

        [Test]
        public void PoolManager_OnDespawnCalled()
        {
            var spawned = PoolManager.Instance.Spawn(pooledObj, null);
            var _poolTester = spawned.GetComponent<PoolTester>();

            // Clears both flags first, so a true despawnCalled afterwards can only come from the
            // Despawn call below.
            _poolTester.spawnCalled = false;
            _poolTester.despawnCalled = false;

            spawned.Despawn();

            NUnit_Assert.That(_poolTester.despawnCalled, Is.True);
        }

        [Test]
        public void PoolManager_SpawnActivatesObject()
        {
            var spawned = PoolManager.Instance.Spawn(pooledObj, null);

            NUnit_Assert.That(spawned.gameObject.activeInHierarchy, Is.True);
        }

        [Test]
        public void PoolManager_DespawnDeactivatesObject()
        {
            var spawned = PoolManager.Instance.Spawn(pooledObj, null);
            spawned.Despawn();

            NUnit_Assert.That(spawned.gameObject.activeInHierarchy, Is.False);
        }

        // needed to hold PooledObject events to update states
        class PoolTester : MonoBehaviour
        {
            /// <summary>
            /// Set in Awake, which Unity runs before OnEnable on the same component, so the
            /// subscriptions in OnEnable always find it assigned.
            /// </summary>
            PooledObject _cachedPooledObj;

            // state trackers
            public bool instantiateCalled;
            public bool spawnCalled;
            public bool despawnCalled;

            Coroutine testCroutine;

            void Awake()
            {
                _cachedPooledObj = GetComponent<PooledObject>();
            }

            void OnEnable()
            {
                // Handlers are added on every enable and removed on every disable, so each active
                // period holds exactly one subscription per event.
                _cachedPooledObj.OnInstantiate += OnInstantiateEvent;
                _cachedPooledObj.OnSpawn += OnSpawnedEvent;
                _cachedPooledObj.OnDespawn += OnDespawnEvent;
            }

            void OnDisable()
            {
                _cachedPooledObj.OnInstantiate -= OnInstantiateEvent;
                _cachedPooledObj.OnSpawn -= OnSpawnedEvent;
                _cachedPooledObj.OnDespawn -= OnDespawnEvent;
            }

            void OnInstantiateEvent()
            {
                // The flags are only ever set to true here; they reset only when a test clears
                // them, as the despawn test does.
                instantiateCalled = true;
            }

            void OnSpawnedEvent()
            {
                spawnCalled = true;
            }

            void OnDespawnEvent()
            {
                despawnCalled = true;
            }
        }
    }
}
