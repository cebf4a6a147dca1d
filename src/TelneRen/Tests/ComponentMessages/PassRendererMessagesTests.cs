/*
 * Play-mode tests checking that PassRendererMessages on a visible sphere passes OnBecameVisible
 * and OnBecameInvisible on to a separate receiver object. OneTimeSetUp builds the sphere, the
 * receiver and a camera at x=50 once. SetUp clears the receiver's flags. Each test then moves the
 * sphere by a fixed step every frame and checks the matching flag until a 10-second budget runs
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
    [TestOf(typeof(PassRendererMessages))]
    [Author(name: "Sam Tester", email: "sam.tester@studio.example")]
    public class PassRendererMessagesTests
    {
        #region Privates

        GameObject goTest1, messageReceiverObj, cam;
        MessageReciverCheck receiverCheck;

        float timer;

        /// <summary>
        /// Records the two visibility callbacks as flags. Its object has no renderer, so the flags
        /// are set through the relay on goTest1.
        /// </summary>
        class MessageReciverCheck : MonoBehaviour
        {
            public bool onBecameVisibleReceived;
            public bool onBecameInvisibleReceived;

            public void Reset()
			{
                onBecameVisibleReceived = false;
                onBecameInvisibleReceived = false;
            }

			void OnBecameVisible()
			{
                onBecameVisibleReceived = true;
            }

            void OnBecameInvisible()
            {
                onBecameInvisibleReceived = true;
            }
        }

        #endregion

        #region Setup and TearDown

        [OneTimeSetUp]
        public void Init()
		{
            goTest1 = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            goTest1.transform.position = new Vector3(50, 0, 0);

            messageReceiverObj = new GameObject("messageReceiverObj");
            receiverCheck = messageReceiverObj.AddComponent<MessageReciverCheck>();

            cam = new GameObject("Camera");
            cam.AddComponent<Camera>();
            // The camera sits 10 units in front of the plane z=0 at x=50, so the sphere's x
            // position decides whether it is in view.
            cam.transform.Translate(50, 0, -10f);

            goTest1.AddComponent<PassRendererMessages>().target = messageReceiverObj;
        }

        [SetUp]
        public void Reset()
		{
            receiverCheck.Reset();
        }

        [OneTimeTearDown]
        public void CleanUp()
		{
            Object.DestroyImmediate(goTest1);
            Object.DestroyImmediate(messageReceiverObj);
            Object.DestroyImmediate(cam);
        }

        #endregion

        #region Tests

        [UnityTest]
        public IEnumerator BecameVisibleMessagePassed()
        {
            // Starts 100 units left of the camera's x and moves right toward it.
            goTest1.transform.position = new Vector3(-50, 0, 0);
            receiverCheck.Reset();

            timer = 10f;
            while (timer >= 0)
			{
                // The step is one unit per frame, not per second, so the speed depends on frame
                // rate: at 60 fps the sphere covers the 100 units in under 2 seconds.
                goTest1.transform.Translate(1, 0, 0);

                if (receiverCheck.onBecameVisibleReceived)
				{
                    Assert.That(true);
                    yield break;
				}

                timer -= Time.deltaTime;
                yield return null;
			}

            Assert.That(false, "BecameVisible message was not received.");
        }

        [UnityTest]
        public IEnumerator BecameInvisibleMessagePassed()
        {
            goTest1.transform.position = new Vector3(0, 0, 0);
            receiverCheck.Reset();

            timer = 10f;
            while (timer >= 0)
            {
                // Moves one unit left per frame, away from the camera's x of 50.
                goTest1.transform.Translate(-1, 0, 0);

                if (receiverCheck.onBecameInvisibleReceived)
                {
                    Assert.That(true);
                    yield break;
                }

                timer -= Time.deltaTime;
                yield return null;
            }

            Assert.That(false, "BecameInvisible message was not received.");
        }

        #endregion
    }
}
