/*
 * Checks that PassCollider2DMessages on one physics body relays its 2D collision and trigger
 * callbacks to a separate receiver object. Two sprite boxes are stacked at x = 50 in front of a
 * camera, and only the upper box, goTest1, carries the relay. Before each test, SetUp puts both
 * boxes back in place and gives the upper box gravity so that it falls onto the lower one. Each
 * test picks solid or trigger mode, waits half a second, then polls every frame until a matching
 * flag is set or its timeout runs out.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.TestTools;
using NUnit.Framework;
using TelneRen.ComponentMessages;


namespace TelneRen.Tests.ComponentMessages
{
	[TestFixture]
	[TestOf(typeof(PassCollider2DMessages))]
	[Author(name: "Test Author", email: "author@studio.example")]
	public class PassCollider2DMessagesTests
	{
		GameObject goTest1;
		GameObject goTest2;

		GameObject messageReceiverObj;
		GameObject cam;

		MessageReciverCheck receiverCheck;
		/// <summary>
		/// This is a countdown in seconds that every polling loop reuses; each test sets it anew.
		/// </summary>
		float timer;

		[OneTimeSetUp]
		public void Init()
		{
			messageReceiverObj = new GameObject("messageReceiverObj");
			receiverCheck = messageReceiverObj.AddComponent<MessageReciverCheck>();

			cam = new GameObject("Camera");
			cam.AddComponent<Camera>();
			cam.transform.Translate(50, 0, -10);

			// Both sprites share one 50 by 50 pixel texture. At 100 pixels per unit the upper box
			// is 0.5 units wide, and at 50 pixels per unit the lower box is 1 unit wide.
			Texture2D tex = new Texture2D(50, 50, TextureFormat.RGBA32, false);
			Sprite sp = Sprite.Create(tex, new Rect(0, 0, 50, 50), new Vector2(0.5f, 0.5f), 100);
			goTest1 = new GameObject("Sprite1");
			goTest1.AddComponent<SpriteRenderer>().sprite = sp;
			goTest1.AddComponent<BoxCollider2D>();
			// Gravity is zero here so nothing falls before the first SetUp runs.
			goTest1.AddComponent<Rigidbody2D>().gravityScale = 0;
			goTest1.transform.position = new Vector3(50, 2, 0);

			sp = Sprite.Create(tex, new Rect(0, 0, 50, 50), new Vector2(0.5f, 0.5f), 50);
			goTest2 = new GameObject("Sprite2");
			goTest2.AddComponent<SpriteRenderer>().sprite = sp;
			goTest2.AddComponent<BoxCollider2D>();
			goTest2.AddComponent<Rigidbody2D>().gravityScale = 0;
			// A large mass keeps the lower box from being pushed far when the upper box lands on
			// it.
			goTest2.GetComponent<Rigidbody2D>().mass = 1000;
			goTest2.transform.position = new Vector3(50, -2, 0);

			// Only the upper box relays, so every flag on the receiver comes from contacts that
			// goTest1 takes part in.
			goTest1.AddComponent<PassCollider2DMessages>().target = messageReceiverObj;
		}

		[SetUp]
		public void Reset()
		{
			receiverCheck.Reset();
			// At y = 2 and y = -2, the upper box's bottom sits at 1.75 and the lower box's top at
			// -1.5, which leaves a 3.25 unit gap to fall through.
			goTest1.transform.position = new Vector3(50, 2, 0);
			goTest2.transform.position = new Vector3(50, -2, 0);
			goTest1.transform.eulerAngles = Vector3.zero;
			goTest2.transform.eulerAngles = Vector3.zero;

			// Clearing velocity stops motion from the previous test from carrying into this one.
			goTest1.GetComponent<Rigidbody2D>().velocity = Vector3.zero;
			// Only the upper box falls; the lower one stays where it is with zero gravity.
			goTest1.GetComponent<Rigidbody2D>().gravityScale = 1;

			goTest2.GetComponent<Rigidbody2D>().velocity = Vector3.zero;
			goTest2.GetComponent<Rigidbody2D>().gravityScale = 0;
		}

		[OneTimeTearDown]
		public void CleanUp()
		{
			GameObject.DestroyImmediate(goTest1);
			GameObject.DestroyImmediate(goTest2);
			GameObject.DestroyImmediate(messageReceiverObj);
			GameObject.DestroyImmediate(cam);
		}

		[UnityTest]
		public IEnumerator CollisionEnter2DMessagePassed()
		{
			receiverCheck.Reset();
			// The boxes are shared and the trigger tests turn isTrigger on, so each test sets the
			// mode it needs.
			goTest1.GetComponent<Collider2D>().isTrigger = false;
			yield return new WaitForSeconds(0.5f);

			timer = 5.0f;
			while (timer >= 0) {	
				if (receiverCheck.collisionEnterReceived == true ) {
					Assert.That(true);
					yield break;
				} 

				// Subtracting each frame's time ends the loop after about five seconds of frames.
				timer -= Time.deltaTime;
				yield return null;
		    }
			// This assertion fails on purpose, so the test is reported as failed with this
			// message.
			Assert.That(false, "CollisionEnter2D message was not received.");

		}

		[UnityTest]
		public IEnumerator CollisionStay2DMessagePassed() 
		{
			receiverCheck.Reset();
			goTest1.GetComponent<Collider2D>().isTrigger = false;
			yield return new WaitForSeconds(0.5f);

			timer = 2.0f;
			while (timer >= 0) {	
				if (receiverCheck.collisionStayReceived == true ) {
					Assert.That(true);
					yield break;
				} 

				timer -= Time.deltaTime;
				yield return null;
		    }
			Assert.That(false, "CollisionStay2D message was not received.");
		}

		[UnityTest]
		public IEnumerator CollisionExit2DMessagePassed() 
		{
			receiverCheck.Reset();
			goTest1.GetComponent<Collider2D>().isTrigger = false;
			yield return new WaitForSeconds(0.5f);

			timer = 4.0f;
			while (timer >= 0) {	
				// Small random turns each frame shake the resting contact so that the boxes can
				// separate and an exit can happen.
				goTest2.transform.Rotate (new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), Random.Range(-1f, 1f)) * 10);
				if (receiverCheck.collisionExitReceived == true ) {
					Assert.That(true);
					yield break;
				} 

				timer -= Time.deltaTime;
				yield return null;
		    }
			Assert.That(false, "CollisionExit2D message was not received.");
		}

		[UnityTest]
		public IEnumerator TriggerEnter2DMessagePassed()
		{
			receiverCheck.Reset();
			// As a trigger, the upper box falls into the lower box instead of resting on it.
			goTest1.GetComponent<Collider2D>().isTrigger = true;
			yield return new WaitForSeconds(0.5f);

			timer = 2.0f;
			while (timer >= 0) {	
				if (receiverCheck.triggerEnterReceived == true ) {
					Assert.That(true);
					yield break;
				} 

				timer -= Time.deltaTime;
				yield return null;
		    }
			Assert.That(false, "TriggerEnter2D message was not received.");
		}

		[UnityTest]
		public IEnumerator TriggerStay2DMessagePassed() 
		{
			receiverCheck.Reset();
			goTest1.GetComponent<Collider2D>().isTrigger = true;
			yield return new WaitForSeconds(0.5f);

			timer = 2.0f;
			while (timer >= 0) {	
				if (receiverCheck.triggerStayReceived == true ) {
					Assert.That(true);
					yield break;
				} 

				timer -= Time.deltaTime;
				yield return null;
		    }
			Assert.That(false, "TriggerStay2D message was not received.");
		}

		[UnityTest]
		public IEnumerator TriggerExit2DMessagePassed() 
		{
			receiverCheck.Reset();
			goTest1.GetComponent<Collider2D>().isTrigger = true;
			yield return new WaitForSeconds(0.5f);

			// The upper box has to pass all the way through the lower box before it leaves, so
			// this loop gets a longer timeout.
			timer = 4.0f;
			while (timer >= 0) {	
				if (receiverCheck.triggerExitReceived == true ) {
					Assert.That(true);
					yield break;
				} 

				timer -= Time.deltaTime;
				yield return null;
		    }
			Assert.That(false, "TriggerExit2D message was not received.");
		}

		/// <summary>
		/// The receiver has no collider, so these handlers can be reached only through the relay.
		/// </summary>
		class MessageReciverCheck : MonoBehaviour 
		{
			public bool collisionEnterReceived;
			public bool collisionStayReceived;
			public bool collisionExitReceived;
			public bool triggerEnterReceived;
			public bool triggerStayReceived;
			public bool triggerExitReceived;


			public void Reset()
			{
				collisionEnterReceived = false;
				collisionStayReceived = false;
				collisionExitReceived = false;
				triggerEnterReceived = false;
				triggerStayReceived = false;
				triggerExitReceived = false;
			}


			void OnCollisionEnter2D(Collision2D collision)
			{
				collisionEnterReceived = true;
			}


			void OnCollisionStay2D(Collision2D collision)
			{
				collisionStayReceived = true;
			}


			void OnCollisionExit2D(Collision2D collision)
			{
				collisionExitReceived = true;
			}


			void OnTriggerEnter2D(Collider2D collider)
			{
				triggerEnterReceived = true;
			}


			void OnTriggerStay2D(Collider2D collider)
			{
				triggerStayReceived = true;
			}


			void OnTriggerExit2D(Collider2D collider)
			{
				triggerExitReceived = true;
			}

		}
	}
}
