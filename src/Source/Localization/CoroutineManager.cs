/*
 * Runs coroutines on a lazily created hidden GameObject that survives scene loads, so static code
 * without its own MonoBehaviour can start coroutines through Start.
 */
using System.Collections;
using UnityEngine;
using Object = UnityEngine.Object;

namespace I2.Loc {

	public class CoroutineManager : MonoBehaviour {

		private static CoroutineManager mInstance;

		private static CoroutineManager pInstance {
			get {
				if (mInstance == null) {
					var go = new GameObject("_Coroutiner") { hideFlags = HideFlags.HideAndDontSave };
					mInstance = go.AddComponent<CoroutineManager>();
					DontDestroyOnLoad(go);
				}

				return mInstance;
			}
		}

		/// <summary>
		/// Keeps the object alive across scene loads even when the component is added some other
		/// way than through pInstance.
		/// </summary>
		private void Awake() {
			DontDestroyOnLoad(gameObject);
		}

		public static Coroutine Start(IEnumerator coroutine) {
			return pInstance.StartCoroutine(coroutine);
		}
	}
}
