/*
 * Manages a panel that hides and reappears around battles and pause or bestiary screens, and runs
 * a full-screen map the player can drag. It also slides an icons panel between two heights.
 * BattleStarted and BattleEnded come from the GameManager, which is found by tag and cached.
 * PauseOpen and PauseClose come from the TopBarPanel; both handlers are attached in OnEnable and
 * removed in OnDisable. OpenMap and CloseMap set _onMap, which gates the drag input checked in
 * Update. They also switch the chunk manager between activating every chunk and distance-based
 * activation.
 */
using System;
using System.Collections;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using TelneRen.UI;
using TelneRen.Pooling;

namespace Gallanix.PlatformSystem {
	public class MapPanel : PanelBase {
		[SerializeField]
		GameObject _fullScreenMap = null;
		[SerializeField]
		Transform _mapCamera = null;
		[SerializeField]
		Vector2 _mapLeftBoundrie;
		[SerializeField]
		Vector2 _mapRightBoundrie;
		[SerializeField]
		float _scrollSpeed;
		[SerializeField]
		LevelChunksManager _chunksManager = null;
		[SerializeField]
		RectTransform _iconsPanelRect = null;
		[SerializeField]
		float _showTime;
		[SerializeField]
		Canvas _controlsCanvas = null;

		bool _onMap;
		bool _iconsOpen;
		Vector3 _lastTouchXPos;
		TopBarPanel _topBarPanel = null;
		GameManager _gameManagerObj = null;

		#region Database

		/// <summary>
		/// Searches by tag only while nothing is cached, so it keeps searching on each access until
		/// a GameManager exists. It returns null when none is found, so every caller checks the
		/// result before using it.
		/// </summary>
		private GameManager GameManagerObj {
			get {
				if (_gameManagerObj == null) {
					GameObject gameManager = GameObject.FindWithTag("GameManager");
					if (gameManager != null) {
						_gameManagerObj = gameManager.GetComponent<GameManager>();
					}
				}
				return _gameManagerObj;
			}
		}

		#endregion

		#region Lifecycle

		private void OnEnable() {
			if (GameManagerObj != null) {
				GameManagerObj.OnBattleStarted += BattleStarted;
				GameManagerObj.OnBattleEnded += BattleEnded;
			}
			_topBarPanel = GameObject.FindObjectOfType<TopBarPanel>();
			if (_topBarPanel != null) {
				Debug.Log("subscribe enableee");
				_topBarPanel.OnShowPause += PauseOpen;
				_topBarPanel.OnShowBestiary += PauseOpen;
				_topBarPanel.OnHidePause += PauseClose;
			}
		}

		private void OnDisable() { 
			UnscubscribeToEvents();
		}

		private void OnDestroy() {
			
		}

		private void UnscubscribeToEvents() {
			Debug.Log("Star unsubcribe");
			if (GameManagerObj != null) {
				GameManagerObj.OnBattleStarted -= BattleStarted;
				GameManagerObj.OnBattleEnded -= BattleEnded;
			}
			if (_topBarPanel != null) {
				Debug.Log("unsubscribe scena changed");
				_topBarPanel.OnShowPause -= PauseOpen;
				_topBarPanel.OnHidePause -= PauseClose;
				_topBarPanel.OnShowBestiary -= PauseOpen;
			}

		}

    	#endregion

		private void Update() {
			if (_onMap) {
				MapInput();
			}
		}

		/// <summary>
		/// Hides the panel only through the canvas group's alpha, interactivity and raycasts; Hide
		/// is not called here.
		/// </summary>
		void BattleStarted(object sender, EventArgs e) {
			Debug.Log("hide map");
			CachedCanvasGroup.alpha = 0f;
			CachedCanvasGroup.interactable = false;
			CachedCanvasGroup.blocksRaycasts = false;
		}

		void BattleEnded(object sender, EventArgs e) {
			Debug.Log("show map");
			// Invoke looks the method up by its string name, so renaming ShowMap would break this
			// call without any compile error.
			Invoke("ShowMap", 1f);
		}

		private void ShowMap() {
			CachedCanvasGroup.alpha = 1f;
			CachedCanvasGroup.interactable = true;
			CachedCanvasGroup.blocksRaycasts = true;
		}

		private void PauseOpen() {
			// Pause and bestiary events are ignored during a battle, so the panel keeps the hidden
			// state that BattleStarted gave it.
			if (GameManagerObj != null && GameManagerObj.IsCurrentlyInBattle()) {
				return;
			}
			Debug.Log("hide map");
			Hide(true);
			CachedCanvasGroup.alpha = 0f;
			CachedCanvasGroup.interactable = false;
			CachedCanvasGroup.blocksRaycasts = false;
		}

		private void PauseClose() {
			if (GameManagerObj != null && GameManagerObj.IsCurrentlyInBattle()) {
				return;
			}
			Debug.Log("show map");
			Show(true);
			CachedCanvasGroup.alpha = 1f;
			CachedCanvasGroup.interactable = true;
			CachedCanvasGroup.blocksRaycasts = true;
		}

		/// <summary>
		/// While button 0 is held, the camera moves by the pointer's change since the last frame,
		/// opposite to the drag. Example: the pointer moves 20 px right with _scrollSpeed 0.5 and
		/// deltaTime 0.02. The camera then translates x by (-20)*0.5*0.02 = -0.2 in its own local
		/// space.
		/// </summary>
		private void MapInput() {
			if (Input.GetMouseButtonDown(0)) {
				_lastTouchXPos = Input.mousePosition;
			}
			if (Input.GetMouseButton(0)) {
				_mapCamera.Translate (new Vector3 ((_lastTouchXPos.x - Input.mousePosition.x) * _scrollSpeed, (_lastTouchXPos.y - Input.mousePosition.y) * _scrollSpeed, 0) * Time.deltaTime);
				_lastTouchXPos = Input.mousePosition;
			}
			// Clamping runs every frame, not only while dragging. _mapLeftBoundrie acts as the
			// minimum corner and _mapRightBoundrie as the maximum corner on both x and y.
			_mapCamera.position = new Vector3 (
				Mathf.Clamp(_mapCamera.position.x, _mapLeftBoundrie.x, _mapRightBoundrie.x),
				Mathf.Clamp(_mapCamera.position.y, _mapLeftBoundrie.y, _mapRightBoundrie.y),
				_mapCamera.position.z
		     );
		}

		/// <summary>
		/// Resets the camera to local (0, 10), keeping its z, so each time the map opens or closes
		/// it starts from the same view.
		/// </summary>
		public void OpenMap() {
			_onMap = true;
			_fullScreenMap.SetActive (true);
			_mapCamera.localPosition = new Vector3(0f, 10f, _mapCamera.localPosition.z);
			_chunksManager.ActivateAllChunks ();
		}

		public void CloseMap() {
			_onMap = false;
			_fullScreenMap.SetActive (false);
			_mapCamera.localPosition = new Vector3(0f, 10f, _mapCamera.localPosition.z);
			_chunksManager.StartActivationOfChunksBasedOnDistance ();
		}

		public void ChangeIconsPanelPos() {
			// Stops any slide still running, so two coroutines never drive the panel at once. This
			// also stops every other coroutine on this component.
			StopAllCoroutines ();
			if (_iconsOpen) {
				_iconsOpen = false;
				StartCoroutine (ChangePagesPanelPos (120));
			} else {
				_iconsOpen = true;
				StartCoroutine (ChangePagesPanelPos (-40));
			}
		}

		/// <summary>
		/// Each frame, step grows by deltaTime/_showTime. Mathf.Lerp clamps step at 1, so the
		/// frames until step passes 1.05 just hold the target. Example: _showTime 0.5 at 60 fps
		/// adds about 0.033 per frame, which ends after about 32 frames.
		/// </summary>
		private IEnumerator ChangePagesPanelPos(float targetPos) {
			float step = 0;
			float startPos = _iconsPanelRect.anchoredPosition.y;
			while (step < 1.05f) {
				step += Time.deltaTime / _showTime;
				_iconsPanelRect.anchoredPosition = new Vector2 (_iconsPanelRect.anchoredPosition.x, Mathf.Lerp(startPos, targetPos, step));
				yield return null;
			}
			yield return null;
		}
	}
}
