/*
 * Exercises a PrefabPool fixture that shares one pool and one template object across every test,
 * built once in Init and emptied with Clear before each test so counts start fresh. Most tests
 * call Init with the template, then spawn, despawn or allocate, and assert counts and per-instance
 * fields. The counting tests rely on Init preallocating the template's instanceCount instances, so
 * SpawnedCount plus DespawnedCount equals AllocatedInstanceCount. One coroutine test yields before
 * checking that Clear destroyed spawned objects.
 */
using TelneRen.Pooling;
using NUnit.Framework;
using System.Collections;
using UnityEngine;
using UnityEngine.TestTools;

namespace TelneRen.Tests.Pooling {
	[TestFixture]
	[TestOf (typeof (PrefabPool))]
	[Author ("Sample Author", "sample.author@studio.example")]
	public class PrefabPoolTests {
		/// <summary>
		/// A plain scene object whose PooledObject acts as the pool's template; its instanceCount
		/// is set from the field below.
		/// </summary>
		PooledObject pooledObj;
		PrefabPool testPool;
		/// <summary>
		/// Every count expectation below is built on this value, so changing it moves all of them
		/// together.
		/// </summary>
		int instanceCount = 10;

		[OneTimeSetUp]
		public void Init () {
			// Built once for the whole fixture, not per test, so every test's Init reuses this
			// same template.
			GameObject go = new GameObject ("TestPooledObj");
			pooledObj = go.AddComponent<PooledObject> ();
			pooledObj.instanceCount = instanceCount;

			GameObject poolGo = new GameObject ("PoolObj");
			testPool = poolGo.AddComponent<PrefabPool> ();
		}

		[SetUp]
		public void Reset () {
			// SetUp runs before each test; Clear empties whatever the previous test spawned or
			// allocated, since the pool object itself is never recreated.
			if (testPool != null) {
				testPool.Clear ();
			}
		}

		[OneTimeTearDown]
		public void CleanUp () {
			// DestroyImmediate removes both objects at once, so nothing from this fixture remains
			// for later fixtures.
			Object.DestroyImmediate (pooledObj.gameObject);
			Object.DestroyImmediate (testPool.gameObject);
		}

		#region Tests
		[Test]
		public void PrefabPool_CanClearUninitializedPool () {
			Assert.DoesNotThrow (() => {
				testPool.Clear ();
			});
		}

		// SpawnedCount Tests
		[Test]
		public void PrefabPool_SpawnedCountIsZeroAtStart () {
			testPool.Init (pooledObj);
			Assert.That (testPool.SpawnedCount, Is.Zero);
		}

		[Test]
		public void PrefabPool_SpawnedCountIsZeroAfterClear () {
			testPool.Init (pooledObj);
			testPool.Clear ();
			Assert.That (testPool.SpawnedCount, Is.Zero);
		}

		[Test]
		public void PrefabPool_SpawnedCountsCorrectly ([Range (0, 10)] int spawnCount) {
			testPool.Init (pooledObj);
			for (int i = 0; i < spawnCount; i++) {
				testPool.Spawn (null);
			}
			Assert.That (testPool.SpawnedCount, Is.EqualTo (spawnCount));
		}


		// DespawnedCount Tests
		[Test]
		public void PrefabPool_DespawnedCountIsFullAtStart () {
			testPool.Init (pooledObj);
			// Expects Init to create instanceCount instances, all despawned, before anything is
			// spawned.
			Assert.That (testPool.DespawnedCount, Is.EqualTo (instanceCount));
		}

		[Test]
		public void PrefabPool_DespawnedCountIsZeroAfterClear () {
			testPool.Init (pooledObj);
			testPool.Clear ();
			Assert.That (testPool.DespawnedCount, Is.Zero);
		}

		[Test]
		public void PrefabPool_DespawnedCountsCorrectly ([Range (0, 10)] int spawnCount) {
			testPool.Init (pooledObj);
			for (int i = 0; i < spawnCount; i++) {
				testPool.Spawn (null);
			}
			// For example, 3 spawns from 10 preallocated instances leave 7 despawned.
			Assert.That (testPool.DespawnedCount, Is.EqualTo (instanceCount - spawnCount));
		}


		// TotalAllocatedCount Tests
		[Test]
		public void PrefabPool_TotalAllocatedCountIsCorrect ([Range (0, 10)] int spawnCount) {
			testPool.Init (pooledObj);
			for (int i = 0; i < spawnCount; i++) {
				testPool.Spawn (null);
			}
			// Spawning up to instanceCount reuses preallocated instances, so the total is expected
			// to stay at 10 for every case.
			Assert.That (testPool.AllocatedInstanceCount, Is.EqualTo (instanceCount));
		}

		[Test]
		public void PrefabPool_PrefabPool_TotalAllocatedCountIsZeroAfterClear () {
			testPool.Init (pooledObj);
			testPool.Clear ();
			Assert.That (testPool.AllocatedInstanceCount, Is.Zero);
		}

		[Test]
		public void PrefabPool_AllocateInstances_NegativeValuesClampedToZero ([Range (-100, 0, 10)] int allocationCount) {
			testPool.Init (pooledObj);
			testPool.AllocateInstances (allocationCount);

			Assert.That (testPool.AllocatedInstanceCount, Is.EqualTo (instanceCount));
		}

		[Test]
		public void PrefabPool_AllocateInstances_AllocatesInstancesCorrectly ([Range (0, 100, 10)] int allocationCount) {
			testPool.Init (pooledObj);
			testPool.AllocateInstances (allocationCount);

			// Adds on top of Init's instances: allocating 30 should give 30 + 10 = 40.
			Assert.That (testPool.AllocatedInstanceCount, Is.EqualTo (allocationCount + instanceCount));
		}


		// Spawn Tests
		[Test]
		public void PrefabPool_Spawn_SpawnsCorrectly () {
			testPool.Init (pooledObj);
			PooledObject obj = testPool.Spawn (null);

			Assert.That (obj != null, Is.True);
		}

		[Test]
		public void PrefabPool_Spawn_SpawnTimeSetsCorrectly () {
			testPool.Init (pooledObj);

			// Time.time does not change within a frame, so the value read just before Spawn should
			// match spawnTime almost exactly.
			float time = Time.time;
			PooledObject obj = testPool.Spawn (null);

			Assert.That (obj.spawnTime, Is.EqualTo (time).Within (0.000001f));
		}

		[Test]
		public void PrefabPool_Spawn_PoolManagedPrefabPoolSetsCorrectly () {
			testPool.Init (pooledObj);
			PooledObject obj = testPool.Spawn (null);

			Assert.That (obj.prefabPool, Is.EqualTo (testPool));
		}

		[Test]
		public void PrefabPool_Spawn_PassesSpawnerCorrectly () {
			testPool.Init (pooledObj);
			// Another pooled instance serves as the spawner, so no extra scene object needs
			// cleanup.
			PooledObject spawner = testPool.Spawn (null);
			PooledObject obj = testPool.Spawn (spawner.gameObject);

			Assert.That (obj.spawner, Is.EqualTo (spawner.gameObject));
		}


		// SpawnAt Tests
		[Test]
		public void PrefabPool_SpawnAt_SpawnsCorrectly () {
			testPool.Init (pooledObj);
			PooledObject obj = testPool.SpawnAt (Vector3.zero, Quaternion.identity, null, null);

			Assert.That (obj != null, Is.True);
		}

		[Test]
		public void PrefabPool_SpawnAt_PassesSpawnerCorrectly () {
			testPool.Init (pooledObj);
			PooledObject spawner = testPool.Spawn (null);
			PooledObject obj = testPool.SpawnAt (Vector3.zero, Quaternion.identity, null, spawner.gameObject);

			Assert.That (obj.spawner, Is.EqualTo (spawner.gameObject));
		}

		[Test]
		public void PrefabPool_SpawnAt_PassesPositionCorrectly (
			[Range (0, 100, 50)] int x,
			[Range (0, 100, 50)] int y,
			[Range (0, 100, 50)] int z) {

			testPool.Init (pooledObj);
			// Three values per axis (0, 50, 100) give 27 combinations.
			PooledObject obj = testPool.SpawnAt (new Vector3 (x, y, z), Quaternion.identity, null, null);

			Assert.That (obj.transform.position, Is.EqualTo (new Vector3 (x, y, z)));
		}

		[Test]
		public void PrefabPool_SpawnAt_PassesRotationCorrectly (
			[Range (0, 100, 50)] int x,
			[Range (0, 100, 50)] int y,
			[Range (0, 100, 50)] int z) {

			testPool.Init (pooledObj);
			PooledObject obj = testPool.SpawnAt (Vector3.zero, Quaternion.Euler (x, y, z), null, null);

			// Compared component by component with a tolerance, since rotations built separately
			// can differ by float rounding.
			Assert.That (obj.transform.rotation.x, Is.EqualTo (Quaternion.Euler (x, y, z).x).Within (0.0001f));
			Assert.That (obj.transform.rotation.y, Is.EqualTo (Quaternion.Euler (x, y, z).y).Within (0.0001f));
			Assert.That (obj.transform.rotation.z, Is.EqualTo (Quaternion.Euler (x, y, z).z).Within (0.0001f));
			Assert.That (obj.transform.rotation.w, Is.EqualTo (Quaternion.Euler (x, y, z).w).Within (0.0001f));
		}

		[Test]
		public void PrefabPool_SpawnAt_PassesParentCorrectly () {
			testPool.Init (pooledObj);
			PooledObject spawner = testPool.Spawn (null);
			// The parent is another pooled instance's transform, which Clear in the next SetUp
			// also handles.
			PooledObject obj = testPool.SpawnAt (Vector3.zero, Quaternion.identity, spawner.transform, null);

			Assert.That (obj.transform.parent, Is.EqualTo (spawner.transform));
		}

		[Test]
		public void PrefabPool_SpawnAt_SpawnTimeSetsCorrectly () {
			testPool.Init (pooledObj);

			float time = Time.time;

			PooledObject obj = testPool.SpawnAt (Vector3.zero, Quaternion.identity, null, null);

			Assert.That (obj.spawnTime, Is.EqualTo (time).Within (0.000001f));
		}

		[Test]
		public void PrefabPool_SpawnAt_PoolManagedPrefabPoolSetsCorrectly () {
			testPool.Init (pooledObj);
			PooledObject obj = testPool.SpawnAt (Vector3.zero, Quaternion.identity, null, null);

			Assert.That (obj.prefabPool, Is.EqualTo (testPool));
		}

		[Test]
		public void PrefabPool_DespawnsCorrectly () {
			testPool.Init (pooledObj);

			PooledObject go1 = testPool.Spawn (null);
			PooledObject go2 = testPool.Spawn (null);

			testPool.Despawn (go1);

			// Only the despawned instance should become inactive; the second checks Despawn does
			// not touch other spawned instances.
			Assert.That (go1.gameObject.activeInHierarchy, Is.False);
			Assert.That (go2.gameObject.activeInHierarchy, Is.True);
		}

		[Test]
		public void PrefabPool_CallingMultipleDespawnsDoesntThrowError () {
			testPool.Init (pooledObj);
			PooledObject go = testPool.Spawn (null);

			Assert.DoesNotThrow (() => {
				// Despawning the same instance repeatedly must not throw.
				testPool.Despawn (go);
				testPool.Despawn (go);
				testPool.Despawn (go);
				testPool.Despawn (go);
				testPool.Despawn (go);
			});
		}

		[Test]
		public void PrefabPool_DespawnsAllCorrectly () {
			testPool.Init (pooledObj);
			PooledObject go1 = testPool.Spawn (null);
			PooledObject go2 = testPool.Spawn (null);
			PooledObject go3 = testPool.Spawn (null);
			testPool.DespawnAll ();

			Assert.That (go1.gameObject.activeInHierarchy, Is.False);
			Assert.That (go2.gameObject.activeInHierarchy, Is.False);
			Assert.That (go3.gameObject.activeInHierarchy, Is.False);
		}

		[Test]
		public void PrefabPool_CallingDespawnAllMultipleTimesDoesntThrowError () {
			testPool.Init (pooledObj);
			Assert.DoesNotThrow (() => {
				testPool.DespawnAll ();
				testPool.DespawnAll ();
				testPool.DespawnAll ();
				testPool.DespawnAll ();
				testPool.DespawnAll ();
			});
		}

		[UnityTest]
		public IEnumerator PrefabPool_ClearDestroysObjects () {
			testPool.Init (pooledObj);

			GameObject go1 = testPool.Spawn (null).gameObject;
			GameObject go2 = testPool.Spawn (null).gameObject;
			testPool.Clear ();
			// Yields 100 ms before checking, leaving time for any destruction deferred to the end
			// of the frame to complete.
			yield return new WaitForSeconds (0.100f);

			// Unity's overloaded == reports a destroyed object as null even while the C# reference
			// is still held.
			Assert.That (go1 == null, Is.True);
			Assert.That (go2 == null, Is.True);
		}

		[Test]
		public void PrefabPool_CallingClearMultipleTimesDoesntThrowError () {
			testPool.Init (pooledObj);
			Assert.DoesNotThrow (() => {
				testPool.Clear ();
				testPool.Clear ();
				testPool.Clear ();
				testPool.Clear ();
				testPool.Clear ();
			});
		}
		#endregion

	}
}
