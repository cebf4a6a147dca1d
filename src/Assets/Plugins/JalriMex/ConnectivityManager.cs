/*
 * Tracks whether the game can reach its server and raises OnConnectivityStatusChanged only when
 * that status flips. Checks start from Init, from ServerCommsManager timeout and network-error
 * events, from resuming while disconnected, from the T key, and every checkTimeSeconds while
 * disconnected. Each check fails at once when the device reports no reachability; otherwise it
 * pings the server in a coroutine.
 */
using System;
using System.Collections;
using Gallanix.ServerComms;
using TelneRen.Extensions;
using TelneRen.Utils;
using UnityEngine;
using UnityEngine.Networking;

public class ConnectivityManager : MonoSingleton<ConnectivityManager>
{
  public Action<bool> OnConnectivityStatusChanged;
  float checkTimer;
  bool checking;
  /// <summary>
  /// Starts true, so a failed first check raises the event and a successful one stays silent.
  /// </summary>
  private bool _connected = true;
  float checkTimeSeconds = 300;

  /// <summary>
  /// Raises the event before storing the value, so handlers calling IsConnected still see the old
  /// state.
  /// </summary>
  bool Connected
  {
    get
    {
      return _connected;
    }
    set
    {
      if (_connected != value)
        OnConnectivityStatusChanged.SafeInvoke(value);
      _connected = value;
    }
  }

  void Update ()
  {
    if (Input.GetKeyDown (KeyCode.T))
    {
      CheckConnectivity ();
    }
    if (!Connected)
    {
      checkTimer -= Time.deltaTime;
      if (checkTimer <= 0)
      {
        // CheckConnectivity resets the timer to checkTimeSeconds itself; this addition only
        // matters when a check is already running and it returns early.
        checkTimer += checkTimeSeconds;
        CheckConnectivity ();
      }
    }
  }

  void OnEnable ()
  {
    if (ServerCommsManager.Instance != null)
    {
      ServerCommsManager.Instance.OnTimeout += HandleServerError;
      ServerCommsManager.Instance.OnNetworkError += HandleServerError;
    }
  }

  void OnDisable ()
  {
    if (ServerCommsManager.Instance != null)
    {
      ServerCommsManager.Instance.OnTimeout -= HandleServerError;
      ServerCommsManager.Instance.OnNetworkError -= HandleServerError;
    }
  }

  public override void Init ()
  {
    base.Init ();
    CheckConnectivity ();
    DontDestroyOnLoad (this.gameObject);
  }

  public void CheckConnectivity ()
  {

    // Several triggers while a ping is in flight start only one coroutine.
    if (checking)
      return;

    Debug.Log ("Started Connectivity Test");
    checking = true;
    checkTimer = checkTimeSeconds;
    if (Application.internetReachability == NetworkReachability.NotReachable)
    {
      Connected = false;
      checking = false;
      return;
    }
    StartCoroutine (CheckConnectivityCoroutine ());
  }

  IEnumerator CheckConnectivityCoroutine ()
  {
    // The base URL comes from GAME_SERVER_URL or the default, with "ping" appended, so the base
    // needs a trailing slash.
    UnityWebRequest webRequest = UnityWebRequest.Get ((System.Environment.GetEnvironmentVariable ("GAME_SERVER_URL") ?? "http://api.playserver.example/wsmobile/v1/") + "ping");
    yield return webRequest.SendWebRequest ();
    // Only transport failures count; an HTTP error status still marks the game connected.
    if (webRequest.isNetworkError)
    {
      Debug.Log ("Check connectivity error: " + webRequest.error);
      Connected = false;
    }
    else
    {
      Debug.Log ("Check connectivity: ok");
      Connected = true;
    }
    webRequest.Dispose ();
    checking = false;
  }

  public bool IsConnected ()
  {
    return Connected;
  }

  void HandleServerError (object sender, EventArgs args)
  {
    CheckConnectivity ();
  }

  void OnApplicationPause (bool pause)
  {
    if (!pause && !IsConnected ())
    {
      CheckConnectivity ();
    }
  }
}
