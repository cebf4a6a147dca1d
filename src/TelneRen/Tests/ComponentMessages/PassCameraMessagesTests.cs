/*
 * Checks that a camera carrying PassCameraMessages relays its pre-cull, pre-render and post-render
 * callbacks to a separate target object. One camera and one receiver are built once and shared by
 * all three tests. Each test clears the receiver's flags, waits for frames to render, and then
 * asserts that its one flag was set.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.TestTools;
using NUnit.Framework;
using TelneRen.ComponentMessages;


namespace TelneRen.Tests.ComponentMessages
{
	[TestFixture]
	[TestOf(typeof(PassCameraMessages))]
	[Author(name: "Test Author", email: "author@studio.example")]
	public class PassCameraMessagesTests
	{
		GameObject messageReceiverObj;
		GameObject cam;

		MessageReciverCheck receiverCheck;

		[OneTimeSetUp]
		public void Init()
		{
			messageReceiverObj = new GameObject("messageReceiverObj");
			receiverCheck = messageReceiverObj.AddComponent<MessageReciverCheck>();

			cam = new GameObject("Camera");
			cam.AddComponent<Camera>();
			// The receiver object has no Camera, so its handlers can be reached only through this
			// relay.
			cam.AddComponent<PassCameraMessages>().target = messageReceiverObj;
		}

		[OneTimeTearDown]
		public void CleanUp()
		{
			GameObject.DestroyImmediate(messageReceiverObj);
			GameObject.DestroyImmediate(cam);
		}

		[UnityTest]
		public IEnumerator PreCullMessagePassed()
		{
			receiverCheck.Reset();
			// Waiting a tenth of a second lets at least one frame render, so the camera fires its
			// callbacks.
			yield return new WaitForSeconds(0.1f);
			Assert.That(receiverCheck.preCullReceived, Is.True);
		}

		[UnityTest]
		public IEnumerator PreRenderMessagePassed()
		{
			receiverCheck.Reset();
			yield return new WaitForSeconds(0.1f);
			Assert.That(receiverCheck.preRenderReceived, Is.True);
		}

		[UnityTest]
		public IEnumerator PostRenderMessagePassed()
		{
			receiverCheck.Reset();
			yield return new WaitForSeconds(0.1f);
			Assert.That(receiverCheck.postRenderReceived, Is.True);
		}



		/// <summary>
		/// Each handler only raises a flag, so a test can see whether its message arrived at least
		/// once since the last Reset.
		/// </summary>
		class MessageReciverCheck : MonoBehaviour
		{
			public bool preCullReceived;
			public bool preRenderReceived;
			public bool postRenderReceived;

			public void Reset()
			{
				preCullReceived = false;
				preRenderReceived = false;
				postRenderReceived = false;
			}

			void OnPreCull()
			{
				preCullReceived = true;
			}


			void OnPreRender()
			{
				preRenderReceived = true;
			}


			void OnPostRender()
			{
				postRenderReceived = true;
			}

		}
	}
}
