/*
 * Checks that PooledObjectSpawner returns an object once a pool is registered for its prefab.
 * OneTimeSetUp creates a PooledObject with an instance count of 1, registers it with
 * PoolManager.Instance and points the spawner at it. The test then calls Spawn once and expects a
 * non-null result.
 */
using NUnit.Framework;
using UnityEngine;
using TelneRen.Pooling;

namespace TelneRen.Tests.Pooling
{
    [TestFixture]
    [TestOf(typeof(PooledObjectSpawner))]
    [Author(name: "Sam Tester", email: "sam.tester@studio.example")]
    public class PooledObjectSpawnerTests
    {
        #region Privates

        PooledObject pooledObj;
        PooledObjectSpawner pooledObjectSpawner;

        /// <summary>
        /// Kept as a field so CleanUp can destroy whatever Spawn returned.
        /// </summary>
        PooledObject spawnedObj;

        #endregion

        #region Setup and TearDown

        [OneTimeSetUp]
        public void Init()
        {
            pooledObj = new GameObject("PooledObj").AddComponent<PooledObject>();
            pooledObj.instanceCount = 1;
            pooledObj.gameObject.AddComponent<PooledObject>();
            PoolManager.Instance.CreatePoolForPrefab(pooledObj);

            pooledObjectSpawner = new GameObject("PooledObjSpawner").AddComponent<PooledObjectSpawner>();
            pooledObjectSpawner.objectToSpawn = pooledObj;
        }

        [OneTimeTearDown]
        public void CleanUp()
        {
            Object.DestroyImmediate(pooledObj.gameObject);
            Object.DestroyImmediate(pooledObjectSpawner.gameObject);
            // spawnedObj stays null if the test ended before Spawn returned, so it is checked
            // before being destroyed.
            if(spawnedObj != null)
			{
                Object.DestroyImmediate(spawnedObj.gameObject);
            }
        }
        #endregion

        #region Tests

        [Test]
        public void PoolManager_OnInstantiateCalled()
        {
            spawnedObj = pooledObjectSpawner.Spawn();
            Assert.That(spawnedObj, Is.Not.Null);
        }
        #endregion
    }
}
