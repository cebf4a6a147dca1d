/*
 * Keeps the Canvas on this object pointed at the current main camera. It assigns Camera.main when
 * enabled and again after every scene load, and it listens to SceneManager.sceneLoaded only
 * between OnEnable and OnDisable.
 */
using TelneRen.Utils;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class PersisnstanUICameraSetter : MonoBehaviour
{
    //---------------------------------------------------------------------------//
    // PRIVATE VARIABLES
    //---------------------------------------------------------------------------//

    #region PRIVATE VARIABLES

    private Canvas _canvas;

    #endregion //PRIVATE VARIABLES

    //---------------------------------------------------------------------------//
    // MONO METHODS
    //---------------------------------------------------------------------------//

    #region MONO METHODS

    void Awake()
    {
        // Cached in Awake, which runs before OnEnable, so the first assignment already has the
        // canvas. Without a Canvas component every assignment is skipped.
        _canvas = GetComponent<Canvas>();
    }

    private void OnEnable()
    {
        if (_canvas != null)
        {
            _canvas.worldCamera = Camera.main;
        }
        // Removed again in OnDisable, so repeated enable cycles never stack handlers.
        SceneManager.sceneLoaded += HandleSceneLoaded;
    }

    private void OnDisable()
    {
        SceneManager.sceneLoaded -= HandleSceneLoaded;
    }

    #endregion // MONO METHODS

    //---------------------------------------------------------------------------//
    // DELEGATE METHODS
    //---------------------------------------------------------------------------//

    #region DELEGATE METHODS

    void HandleSceneLoaded(Scene scene, LoadSceneMode loadMode)
    {
        if( _canvas != null )
        {
            _canvas.worldCamera = Camera.main;
        }
    }

    #endregion //DELEGATE METHODS
}
