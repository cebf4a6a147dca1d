/*
 * Moves the first child of this object along waypoints that are stored as offsets from this
 * object's start position, at a constant speed. The route either loops or runs back and forth.
 * Each LateUpdate first advances to the next node once the current one is reached or passed. It
 * then translates the child toward that node.
 */
using System.Collections.Generic;
using UnityEngine;

public class MovingPlatform : MonoBehaviour {
	public List<Vector3> path;
	[SerializeField]
	float _moveSpeed;
	[SerializeField]
	bool _pingPong;
	[SerializeField]
	SpriteRenderer _spriteRenderer;
	[SerializeField]
	List<Sprite> _sprites;

	private float _lastMag = 1000;
	List<Vector3> _path;
	Vector3 _currentDirrection;
	bool _pingPongDirection = true;
	Transform _platform;
	int _currentPath;


	/// <summary>
	/// Waypoints become world positions once, here, so moving this object later does not shift
	/// them. Awake needs at least one waypoint, one sprite and one child.
	/// </summary>
	private void Awake() {
		_path = new List<Vector3>();
		for (int i = 0; i < path.Count; i++) {
			_path.Add(path[i] + transform.position);
		}
		_platform = transform.GetChild(0);
		FindNearestNode();
		_currentDirrection = Vector3.Normalize(_path[_currentPath] - _platform.transform.position);
		_spriteRenderer.sprite = _sprites[Random.Range(0, _sprites.Count)];
	}

	private void FindNearestNode() {
		float minDist = 100000;
		for (int i = 0; i < _path.Count; i++) {
			if (Vector3.Distance(_platform.position, _path[i]) < minDist) {
				minDist = Vector3.Distance(_platform.position, _path[i]);
				_currentPath = i;
			}
		}
		_lastMag = 1000f;
	}

	private void OnEnable() {
		FindNearestNode();
	}

	private void OnDisable() {
		
	}

	private void LateUpdate() {
		DetermineNextNode();
		MovePlatform();
	}

	private void MovePlatform() {
		_platform.Translate(_currentDirrection * _moveSpeed * Time.deltaTime);
	}

	private void DetermineNextNode() {
		// A node counts as reached within 0.1 units, or when the distance to it grew since the
		// last frame, which means the platform overshot it. Resetting _lastMag to 1000 keeps that
		// overshoot test from firing on the first frame.
		if (Vector3.Distance (_platform.position, _path [_currentPath]) < 0.1f || _lastMag < Vector3.Magnitude (_path [_currentPath] - _platform.transform.position)) {
			if (_pingPong) {
				if (_pingPongDirection) {
					// Ping-pong example with 3 nodes: at index 2 moving forward, the direction
					// flips and the target becomes 1. At index 0 moving back, it flips and the
					// target becomes 1.
					if (_currentPath + 1 >= _path.Count) {
						_pingPongDirection = false;
						_currentPath--;
					} else {
						_currentPath++;
					}	
				} else {
					if (_currentPath - 1 < 0) {
						_pingPongDirection = true;
						_currentPath++;
					} else {
						_currentPath--;
					}	
				}
			} else {
				_currentPath = _currentPath + 1 >= _path.Count ? 0 : _currentPath + 1;
			}	
			_currentDirrection = Vector3.Normalize (_path [_currentPath] - _platform.transform.position);
		}
		// Stored after any node change, so the next frame's overshoot test compares against the
		// current target.
		_lastMag = Vector3.Magnitude(_path [_currentPath] - _platform.transform.position);
	}
}
