/*
 * Play-mode tests checking that PassColliderMessages, placed on a falling sphere, passes collision
 * and trigger callbacks on to a separate target object. OneTimeSetUp builds the scene once: a
 * receiver object whose nested component records each callback as a bool flag, a camera, a light
 * sphere goTest1 above a heavy sphere goTest2, and the relay on goTest1 pointing at the receiver.
 * SetUp runs before each test and puts both spheres back at their start, zeroes their velocity and
 * turns gravity on for goTest1 only. Each test clears the flags, sets whether goTest1's collider
 * is a trigger, waits half a second, then checks its flag every frame until a time budget runs
 * out.
 */
using NUnit.Framework;
using UnityEngine;
using UnityEngine.TestTools;
using System.Collections;
using TelneRen.ComponentMessages;

namespace TelneRen.Tests.ComponentMessages
{
    [TestFixture]
    [TestOf(typeof(PassColliderMessages))]
    [Author(name: "Sam Tester", email: "sam.tester@studio.example")]
    public class PassColliderMessagesTests
    {
        #region Privates

        GameObject goTest1, goTest2, messageReceiverObj, cam;
        /// <summary>
        /// All tests share receiverCheck, and both SetUp and each test clear it, so flags set
        /// during one test are cleared before the next test starts checking.
        /// </summary>
        MessageReciverCheck receiverCheck;

        float timer;

        /// <summary>
        /// Lives on messageReceiverObj, which has no collider or renderer of its own, so the flags
        /// it records come from callbacks that the relay on goTest1 passes on. Each handler only
        /// sets its flag and ignores the argument.
        /// </summary>
        class MessageReciverCheck : MonoBehaviour
        {
            public bool collisionEnterReceived;
            public bool collisionStayReceived;
            public bool collisionExitReceived;
            public bool triggerEnterReceived;
            public bool triggerStayReceived;
            public bool triggerExitReceived;

            /// <summary>
            /// Clears all six flags; called from SetUp and again at the start of each test.
            /// </summary>
            public void Reset()
			{
                collisionEnterReceived = false;
                collisionStayReceived = false;
                collisionExitReceived = false;
                triggerEnterReceived = false;
                triggerStayReceived = false;
                triggerExitReceived = false;
            }

			void OnCollisionEnter(Collision collision)
			{
                collisionEnterReceived = true;
            }

            void OnCollisionStay(Collision collision)
			{
                collisionStayReceived = true;
            }

            void OnCollisionExit(Collision collision)
			{
                collisionExitReceived = true;
            }

            void OnTriggerEnter(Collider collider)
            {
                triggerEnterReceived = true;
            }

            void OnTriggerStay(Collider collider)
			{
                triggerStayReceived = true;
            }

            void OnTriggerExit(Collider collider)
			{
                triggerExitReceived = true;
            }
        }

        #endregion

        #region Setup and TearDown

        [OneTimeSetUp]
        public void Init()
		{
            messageReceiverObj = new GameObject("messageReceiverObj");
            receiverCheck = messageReceiverObj.AddComponent<MessageReciverCheck>();

            cam = new GameObject("Camera");
            cam.AddComponent<UnityEngine.Camera>();
            // Places the camera 10 units back along -Z at the spheres' x of 50, facing them.
            cam.transform.Translate(50f, 0, -10f);

            // Unity's primitive sphere has a diameter of 1, so with centres at y=2 and y=-2 the
            // two surfaces start 3 units apart.
            goTest1 = GameObject.CreatePrimitive(PrimitiveType.Sphere);

            var goTest1RB = goTest1.AddComponent<Rigidbody>();
            goTest1RB.useGravity = false;
            goTest1.transform.position = new Vector3(50, 2f, 0);

            goTest2 = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            var goTest2RB = goTest2.AddComponent<Rigidbody>();
            goTest2RB.useGravity = false;
            // goTest2 has a mass of 1000 against goTest1's default of 1, so the impact barely
            // moves it.
            goTest2.GetComponent<Rigidbody>().mass = 1000;
            goTest2.transform.position = new Vector3(50, -2f, 0);

            // The relay sits on goTest1 and targets the receiver, so the tests observe goTest1's
            // contacts.
            goTest1.AddComponent<PassColliderMessages>().target = messageReceiverObj;
        }

        [SetUp]
        public void Reset()
		{
            // The objects come from OneTimeSetUp and live through every test, so the position,
            // rotation and velocity left by an earlier fall must be restored here.
            receiverCheck.Reset();

            goTest1.transform.position = new Vector3(50, 2f, 0);
            goTest2.transform.position = new Vector3(50, -2f, 0);

            goTest1.transform.eulerAngles = Vector3.zero;
            goTest2.transform.eulerAngles = Vector3.zero;

            goTest1.GetComponent<Rigidbody>().velocity = Vector3.zero;
            // Gravity is turned on here, not in Init, so goTest1 only starts falling once a test
            // begins; goTest2 stays weightless and holds its place.
            goTest1.GetComponent<Rigidbody>().useGravity = true;
            goTest2.GetComponent<Rigidbody>().velocity = Vector3.zero;
            goTest2.GetComponent<Rigidbody>().useGravity = false;
        }

        [OneTimeTearDown]
        public void CleanUp()
		{
            Object.DestroyImmediate(goTest1);
            Object.DestroyImmediate(goTest2);
            Object.DestroyImmediate(messageReceiverObj);
            Object.DestroyImmediate(cam);
        }

        #endregion

        #region Tests

        [UnityTest]
        public IEnumerator CollisionEnterMessagePassed()
        {
            receiverCheck.Reset();
            // A solid collider makes goTest1 land on goTest2 and raise OnCollision callbacks;
            // under the default gravity of 9.81, falling the 3-unit gap takes about sqrt(2*3/9.81)
            // ≈ 0.78 s.
            goTest1.GetComponent<Collider>().isTrigger = false;
            // The half-second pause counts toward the fall time, and the loop then allows 2 more
            // seconds, so contact at about 0.78 s falls inside the window.
            yield return new WaitForSeconds(0.5f);

            // timer is reduced by each frame's deltaTime and the loop yields once per frame, so at
            // 60 fps about 120 checks run before the test fails.
            timer = 2f;
            while (timer >= 0)
			{
                if (receiverCheck.collisionEnterReceived)
				{
                    Assert.That(true);
                    // yield break ends the coroutine, so getting here without a failed assertion
                    // passes the test.
                    yield break;
				}

                timer -= Time.deltaTime;
                yield return null;
			}

            // Reached only when the budget runs out and the flag is still unset.
            Assert.That(false, "CollisionEnter message was not received.");
        }

        [UnityTest]
        public IEnumerator CollisionStayMessagePassed()
        {
            receiverCheck.Reset();
            goTest1.GetComponent<Collider>().isTrigger = false;
            yield return new WaitForSeconds(0.5f);

            timer = 2f;
            while (timer >= 0)
            {
                // OnCollisionStay is sent on frames while the spheres are still touching, so this
                // flag is set shortly after the enter flag.
                if (receiverCheck.collisionStayReceived)
                {
                    Assert.That(true);
                    yield break;
                }

                timer -= Time.deltaTime;
                yield return null;
            }

            Assert.That(false, "CollisionStay message was not received.");
        }

        [UnityTest]
        public IEnumerator CollisionExitMessagePassed()
        {
            receiverCheck.Reset();
            goTest1.GetComponent<Collider>().isTrigger = false;
            yield return new WaitForSeconds(0.5f);

            // The exit callback needs the contact to end, so this test allows 4 seconds instead of
            // 2.
            timer = 4f;
            while (timer >= 0)
            {

                // Each frame goTest2 turns by a random angle of up to 10 degrees about each axis,
                // from Random.Range(-1, 1) scaled by 10.
                goTest2.transform.Rotate(new Vector3(Random.Range(-1.0f, 1.0f), Random.Range(-1.0f, 1.0f), Random.Range(-1.0f, 1.0f)) * 10);

                if (receiverCheck.collisionExitReceived)
                {
                    Assert.That(true);
                    yield break;
                }

                timer -= Time.deltaTime;
                yield return null;
            }

            Assert.That(false, "CollisionExit message was not received.");
        }

        [UnityTest]
        public IEnumerator TriggerEnterMessagePassed()
        {
            receiverCheck.Reset();
            // As a trigger, goTest1 falls through goTest2 instead of resting on it, so it raises
            // OnTrigger callbacks in place of collision callbacks.
            goTest1.GetComponent<Collider>().isTrigger = true;
            yield return new WaitForSeconds(0.5f);

            timer = 2f;
            while (timer >= 0)
            {

                if (receiverCheck.triggerEnterReceived)
                {
                    Assert.That(true);
                    yield break;
                }

                timer -= Time.deltaTime;
                yield return null;
            }

            Assert.That(false, "TriggerEnter message was not received.");
        }

        [UnityTest]
        public IEnumerator TriggerStayMessagePassed()
        {
            receiverCheck.Reset();
            goTest1.GetComponent<Collider>().isTrigger = true;
            yield return new WaitForSeconds(0.5f);

            timer = 2f;
            while (timer >= 0)
            {

                if (receiverCheck.triggerStayReceived)
                {
                    Assert.That(true);
                    yield break;
                }

                timer -= Time.deltaTime;
                yield return null;
            }

            Assert.That(false, "TriggerStay message was not received.");
        }

        [UnityTest]
        public IEnumerator TriggerExitMessagePassed()
        {
            receiverCheck.Reset();

            goTest1.GetComponent<Collider>().isTrigger = true;
            yield return new WaitForSeconds(0.5f);

            // goTest1 has to fall clear of goTest2, with its centre below y=-3. That is a 5-unit
            // drop from y=2, taking about sqrt(2*5/9.81) ≈ 1.01 s, well within the 4-second
            // budget.
            timer = 4f;
            while (timer >= 0)
            {

                if (receiverCheck.triggerExitReceived)
                {
                    Assert.That(true);
                    yield break;
                }

                timer -= Time.deltaTime;
                yield return null;
            }

            Assert.That(false, "TriggerExit message was not received.");
        }
        #endregion
    }
}
