/*
 * Tests two GameObjectExtensions methods: SetLayerRecursive, on hierarchies of the plain objects
 * go1 to go5, and IgnoreCollisionsWithTag, with two spheres in play mode. OneTimeSetUp creates
 * every object once. Before each test, SetUp detaches go1 to go5 and puts them back on the Default
 * layer, so a hierarchy built by one test does not carry into another. The collision test first
 * shows that goTest1 does hit the Player-tagged goTest2, then repeats the drop after calling the
 * extension and expects no hit.
 */
using NUnit.Framework;
using UnityEngine;
using UnityEngine.TestTools;
using TelneRen.Extensions;
using System.Collections;

namespace TelneRen.Tests.Extensions
{
    [TestFixture]
    [TestOf(typeof(GameObjectExtensions))]
    [Author(name: "Sam Tester", email: "sam.tester@studio.example")]
    public class GameObjectExtensionsTests
    {
        #region Privates

        GameObject go1, go2, go3, go4, go5, goTest1, goTest2, cam;

        #endregion

        #region Setup and TearDown

        [OneTimeSetUp]
        public void Init()
        {
            go1 = new GameObject("go1");
            go2 = new GameObject("go2");
            go3 = new GameObject("go3");
            go4 = new GameObject("go4");
            go5 = new GameObject("go5");

            cam = new GameObject("Camera");
            cam.AddComponent<UnityEngine.Camera>();
            cam.transform.Translate(50f, 0, -10f);

            goTest1 = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            Rigidbody rb = goTest1.AddComponent<Rigidbody>();
            rb.useGravity = false;
            // TestClass records goTest1's collisions so the test can tell whether contact
            // happened.
            goTest1.AddComponent<TestClass>();
            goTest1.transform.position = new Vector3(50, 2f, 0);

            goTest2 = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            goTest2.transform.position = new Vector3(50, -2f, 0);
            // goTest2 has a collider but no Rigidbody. Player is one of Unity's built-in tags, and
            // it is the tag the test later ignores.
            goTest2.tag = "Player";
        }

        [SetUp]
        public void Reset()
        {
            go1.transform.SetParent(null);
            go2.transform.SetParent(null);
            go3.transform.SetParent(null);
            go4.transform.SetParent(null);
            go5.transform.SetParent(null);
            // Default, and the TransparentFX layer the tests use, are both built-in Unity layers,
            // so NameToLayer finds them without any project setup.
            go1.layer = LayerMask.NameToLayer("Default");
            go2.layer = LayerMask.NameToLayer("Default");
            go3.layer = LayerMask.NameToLayer("Default");
            go4.layer = LayerMask.NameToLayer("Default");
            go5.layer = LayerMask.NameToLayer("Default");
        }

        [OneTimeTearDown]
        public void CleanUp()
        {
            Object.DestroyImmediate(go1);
            Object.DestroyImmediate(go2);
            Object.DestroyImmediate(go3);
            Object.DestroyImmediate(go4);
            Object.DestroyImmediate(go5);
            Object.DestroyImmediate(goTest1);
            Object.DestroyImmediate(goTest2);
            Object.DestroyImmediate(cam);
        }

        #endregion

        #region Test

        /// <summary>
        /// The flag is set on the first OnCollisionEnter and cleared only by the test itself.
        /// </summary>
        public class TestClass : MonoBehaviour
		{
            public bool collided;

            void OnCollisionEnter(Collision collision)
			{
                collided = true;
			}
        }


        #region SetLayerRecursive

        [Test]
        public void SetLayerRecursive_LayerIsChangedOnAllChildren_OneChild()
        {
            go2.transform.SetParent(go1.transform);

            go1.SetLayerRecursive("TransparentFX");

            Assert.That(go1.layer == LayerMask.NameToLayer("TransparentFX"));
            Assert.That(go2.layer == LayerMask.NameToLayer("TransparentFX"));
        }

        [Test]
        public void SetLayerRecursive_LayerIsChangedOnAllChildren_ManyChildren()
        {
            go2.transform.SetParent(go1.transform);
            go3.transform.SetParent(go1.transform);
            go4.transform.SetParent(go1.transform);

            go1.SetLayerRecursive("TransparentFX");

            Assert.That(go1.layer == LayerMask.NameToLayer("TransparentFX"));
            Assert.That(go2.layer == LayerMask.NameToLayer("TransparentFX"));
            Assert.That(go3.layer == LayerMask.NameToLayer("TransparentFX"));
            Assert.That(go4.layer == LayerMask.NameToLayer("TransparentFX"));
        }

        /// <summary>
        /// A three-level tree: go1 holds go2, go2 holds go3 and go4, and go5 sits under go3. The
        /// method has to reach grandchildren and great-grandchildren, not just direct children.
        /// </summary>
        [Test]
        public void SetLayerRecursive_LayerIsChangedOnAllChildren_ComplexHierarchy()
        {
            go2.transform.SetParent(go1.transform);
            go3.transform.SetParent(go2.transform);
            go4.transform.SetParent(go2.transform);
            go5.transform.SetParent(go3.transform);

            go1.SetLayerRecursive("TransparentFX");

            Assert.That(go1.layer == LayerMask.NameToLayer("TransparentFX"));
            Assert.That(go2.layer == LayerMask.NameToLayer("TransparentFX"));
            Assert.That(go3.layer == LayerMask.NameToLayer("TransparentFX"));
            Assert.That(go4.layer == LayerMask.NameToLayer("TransparentFX"));
            Assert.That(go5.layer == LayerMask.NameToLayer("TransparentFX"));
        }

        #endregion

        #region IgnoreCollisionsWithTag

        [UnityTest]
        public IEnumerator IgnoreCollision()
        {
            yield return new WaitForSeconds(0.1f);
            goTest1.GetComponent<TestClass>().collided = false;
            goTest1.transform.position = new Vector3(50, 2f, 0);
            goTest2.transform.position = new Vector3(50, -2f, 0);
            // Gravity is off from Init, so turning it on here starts the drop onto goTest2; it
            // stays on for the second phase.
            goTest1.GetComponent<Rigidbody>().useGravity = true;
            yield return new WaitForSeconds(2);
            // This first check guards the test itself: if the spheres never collided, the later
            // Is.False would pass for the wrong reason.
            Assert.That(goTest1.GetComponent<TestClass>().collided, Is.True, "Can't check that objects actually collide.");

            goTest1.GetComponent<TestClass>().collided = false;
            goTest1.transform.position = new Vector3(50, 2f, 0);
            goTest2.transform.position = new Vector3(50, -2f, 0);

            // Called after the spheres are reset, so the second 2-second drop runs with the
            // tag-based ignore in place.
            goTest1.IgnoreCollisionsWithTag("Player");

            yield return new WaitForSeconds(2);

            Assert.That(goTest1.GetComponent<TestClass>().collided, Is.False);
        }

        #endregion

        #endregion
    }
}
