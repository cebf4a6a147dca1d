/*
 * Runs TweenUtils' float, Vector2 and Vector3 tweens from zero to one through a nested
 * MonoBehaviour that starts the returned coroutines and records each value and end callback in
 * public fields. Each test resets the field it checks, starts a tween, yields for about its
 * duration, then asserts the end value or whether the end delegate ran. The timescale tests lower
 * Time.timeScale and wait in real time to check that tweens passing false as the last argument do
 * not finish early.
 */
using TelneRen.Tweening;
using NUnit.Framework;
using System.Collections;
using UnityEngine;
using UnityEngine.TestTools;

namespace TelneRen.Tests.Tweening {
	[TestFixture]
	[TestOf (typeof (TweenUtils))]
	[Author ("Sample Author", "sample.author@studio.example")]
	public class TweenUtilsTests {
		GameObject go1;
		TweenChecker tweenChecker;

		#region Nested Classes
		/// <summary>
		/// The TweenUtils methods return IEnumerators, so they need a MonoBehaviour to run them
		/// with StartCoroutine; the update callbacks write each new value into the fields read by
		/// the tests.
		/// </summary>
		class TweenChecker : MonoBehaviour {
			public float testValue;
			public Vector2 testVector2;
			public Vector3 testVector3;

			public bool endDelegateCalled;

			public void TweenFloat (float duration, EaseType easeType) {
				// Tweens 0 to 1 with no end delegate, passing true as the last argument.
				StartCoroutine (TweenUtils.TweenFloat (0.0f, 1.0f, duration, 0.0f, easeType, UpdateTestValue, null, true));
			}

			public void TweenVector2 (float duration, EaseType easeType) {
				StartCoroutine (TweenUtils.TweenVector2 (Vector2.zero, Vector2.one, duration, 0.0f, easeType, UpdateVector2, null, true));
			}

			public void TweenVector3 (float duration, EaseType easeType) {
				StartCoroutine (TweenUtils.TweenVector3 (Vector3.zero, Vector3.one, duration, 0.0f, easeType, UpdateVector3, null, true));
			}

			public void TweenFloatEndDelegate (float duration, EaseType easeType, System.Action endDelegate) {
				StartCoroutine (TweenUtils.TweenFloat (0.0f, 1.0f, duration, 0.0f, easeType, UpdateTestValue, endDelegate, true));
			}

			public void TweenVector2EndDelegate (float duration, EaseType easeType, System.Action endDelegate) {
				StartCoroutine (TweenUtils.TweenVector2 (Vector2.zero, Vector2.one, duration, 0.0f, easeType, UpdateVector2, endDelegate, true));
			}

			public void TweenVector3EndDelegate (float duration, EaseType easeType, System.Action endDelegate) {
				StartCoroutine (TweenUtils.TweenVector3 (Vector3.zero, Vector3.one, duration, 0.0f, easeType, UpdateVector3, endDelegate, true));
			}

			public void TweenFloatTimescale (float duration, EaseType easeType) {
				// Passes false as the last argument and always uses EndDelegateCall, so the
				// timescale tests can check whether the tween finished.
				StartCoroutine (TweenUtils.TweenFloat (0.0f, 1.0f, duration, 0.0f, easeType, UpdateTestValue, EndDelegateCall, false));
			}

			public void TweenVector2Timescale (float duration, EaseType easeType) {
				StartCoroutine (TweenUtils.TweenVector2 (Vector2.zero, Vector2.one, duration, 0.0f, easeType, UpdateVector2, EndDelegateCall, false));
			}

			public void TweenVector3Timescale (float duration, EaseType easeType) {
				StartCoroutine (TweenUtils.TweenVector3 (Vector3.zero, Vector3.one, duration, 0.0f, easeType, UpdateVector3, EndDelegateCall, false));
			}

			public void UpdateTestValue (float newValue) {
				testValue = newValue;
			}

			public void UpdateVector2 (Vector2 newVector) {
				testVector2 = newVector;
			}

			public void UpdateVector3 (Vector3 newVector) {
				testVector3 = newVector;
			}

			/// <summary>
			/// Set only by the end delegate; tests clear it before starting a tween.
			/// </summary>
			public void EndDelegateCall () {
				endDelegateCalled = true;
			}
		}
		#endregion

		#region Setup / Teardown
		[OneTimeSetUp]
		public void OneTimeSetup () {
			// One shared object hosts every tween, so each test must reset the fields it reads.
			go1 = new GameObject ("Tweener");
			tweenChecker = go1.AddComponent<TweenChecker> ();
		}

		[SetUp]
		public void Reset () {
			// Time.timeScale is global, so it is set back to 1 in case a timescale test stopped
			// before restoring it.
			Time.timeScale = 1.0f;
		}

		[OneTimeTearDown]
		public void CleanUp () {
			Object.DestroyImmediate (go1);
		}
		#endregion

		#region Tests
		[UnityTest]
		public IEnumerator TweenUtils_TweenFloat ([Values] EaseType easeType) {
			tweenChecker.testValue = 0.0f;
			tweenChecker.TweenFloat (0.01f, easeType);
			// Waits as long as the tween lasts, then expects the final value to be 1 within 0.001
			// whatever the easing.
			yield return new WaitForSeconds (0.01f);

			Assert.That (tweenChecker.testValue, Is.EqualTo (1.0f).Within (0.001f));
		}

		[UnityTest]
		public IEnumerator TweenUtils_TweenVector2 ([Values] EaseType easeType) {
			tweenChecker.testVector2 = Vector2.zero;
			tweenChecker.TweenVector2 (0.01f, easeType);
			yield return new WaitForSeconds (0.01f);

			Assert.That (tweenChecker.testVector2.x, Is.EqualTo (1.0f).Within (0.001f));
			Assert.That (tweenChecker.testVector2.y, Is.EqualTo (1.0f).Within (0.001f));
		}

		[UnityTest]
		public IEnumerator TweenUtils_TweenVector3 ([Values] EaseType easeType) {
			tweenChecker.testVector3 = Vector3.zero;
			tweenChecker.TweenVector3 (0.01f, easeType);
			yield return new WaitForSeconds (0.01f);

			Assert.That (tweenChecker.testVector3.x, Is.EqualTo (1.0f).Within (0.001f));
			Assert.That (tweenChecker.testVector3.y, Is.EqualTo (1.0f).Within (0.001f));
			Assert.That (tweenChecker.testVector3.z, Is.EqualTo (1.0f).Within (0.001f));
		}

		[UnityTest]
		public IEnumerator TweenUtils_TweenFloat_TweenEndDelegateCalled ([Values] EaseType easeType) {
			tweenChecker.endDelegateCalled = false;
			// The end delegate is passed in explicitly here, unlike the timescale variants.
			tweenChecker.TweenFloatEndDelegate (0.01f, easeType, tweenChecker.EndDelegateCall);
			yield return new WaitForSeconds (0.01f);

			Assert.That (tweenChecker.endDelegateCalled, Is.True);
		}

		[UnityTest]
		public IEnumerator TweenUtils_TweenVector2_TweenEndDelegateCalled ([Values] EaseType easeType) {
			tweenChecker.endDelegateCalled = false;
			tweenChecker.TweenVector2EndDelegate (0.01f, easeType, tweenChecker.EndDelegateCall);
			yield return new WaitForSeconds (0.01f);

			Assert.That (tweenChecker.endDelegateCalled, Is.True);
		}

		[UnityTest]
		public IEnumerator TweenUtils_TweenVector3_TweenEndDelegateCalled ([Values] EaseType easeType) {
			tweenChecker.endDelegateCalled = false;
			tweenChecker.TweenVector3EndDelegate (0.01f, easeType, tweenChecker.EndDelegateCall);
			yield return new WaitForSeconds (0.01f);

			Assert.That (tweenChecker.endDelegateCalled, Is.True);
		}

		[UnityTest]
		public IEnumerator TweenUtils_TweenFloat_Timescale ([Values] EaseType easeType) {
			tweenChecker.endDelegateCalled = false;
			// At scale 0.1, a 0.1 s real-time wait advances scaled time by about 0.01 s, well
			// short of the 0.1 s duration, so the end delegate should not have run.
			Time.timeScale = 0.1f;
			tweenChecker.TweenFloatTimescale (0.1f, easeType);
			yield return new WaitForSecondsRealtime (0.1f);
			// Restored before the assert so a failing assert does not leave time slowed for the
			// next test.
			Time.timeScale = 1.0f;

			Assert.That (tweenChecker.endDelegateCalled, Is.False);
		}

		[UnityTest]
		public IEnumerator TweenUtils_TweenVector2_Timescale ([Values] EaseType easeType) {
			tweenChecker.endDelegateCalled = false;
			Time.timeScale = 0.1f;
			tweenChecker.TweenVector2Timescale (0.1f, easeType);
			yield return new WaitForSecondsRealtime (0.1f);
			Time.timeScale = 1.0f;

			Assert.That (tweenChecker.endDelegateCalled, Is.False);
		}

		[UnityTest]
		public IEnumerator TweenUtils_TweenVector3_Timescale ([Values] EaseType easeType) {
			tweenChecker.endDelegateCalled = false;
			Time.timeScale = 0.1f;
			tweenChecker.TweenVector3Timescale (0.1f, easeType);
			yield return new WaitForSecondsRealtime (0.1f);
			Time.timeScale = 1.0f;

			Assert.That (tweenChecker.endDelegateCalled, Is.False);
		}
		#endregion
	}
}
