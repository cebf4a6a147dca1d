/*
 * Runs the full-screen drawing mode. It fades the main game camera out and disables every other
 * canvas found at that moment. It then activates the drawing container, resets the draw pad to its
 * starting size, colour, pen and texture, and fades the drawing camera in. Closing reverses the
 * sequence, and switching between the gallery and the pad uses the same drawing-camera fade. A
 * single transitioning flag blocks new show, hide and close-gallery requests while a coroutine
 * runs, and a successful server save prepends the painting name to the player's drawing list and
 * the gallery.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Gallanix.ServerComms;
using TelneRen.Extensions;
using TelneRen.Utils;
using UnityEngine;
using TelneRen.Gameplay;
using I2.Loc;

public class Drawing : MonoBehaviour
{
    /// <summary>
    /// Raised by SaveDrawing with the texture taken from the draw pad, after the gallery switch has
    /// been requested.
    /// </summary>
    public Action<Texture2D> OnDrawingSaved;
    public Action OnDrawingClosed;

    public GameCamera drawingCamera;

    public GameObject drawingContainer;
    public GameObject drawingSection;
    public GameObject gallerySection;
    public Canvas drawingCanvas;

    public EP_DrawPadRT drawPad;
    public GalleryPanel galleryPanel;

    public List<GameObject> sizeSelectionSpriteList;

    public GameObject startingColor;
    public RectTransform startingTool;
    public Texture2D startingTexture;
    /// <summary>
    /// Size passed to drawPad.OnClickSize when the screen opens; the highlighted size sprite at
    /// that moment is always index 1, set separately.
    /// </summary>
    public int startintSize;

    /// <summary>
    /// When set, the next completed hide looks up a DrawingPropsManager, applies drawings to props,
    /// then clears this flag.
    /// </summary>
    public bool shouldUpdatePropManager;

    private GameCamera mainCamera;

    private PausePanel _pausePanel;
    private bool transitioning;
    private Canvas[] levelCanvases;

    /// <summary>
    /// Lets other code or the inspector request the screen by setting showScreenNow. The flag is
    /// cleared before the call, so each set triggers one show.
    /// </summary>
    private void Update()
    {
        if (showScreenNow)
        {
            showScreenNow = false;
            ShowDrawingScreen();
        }
    }

    private void Start()
    {
        StartCoroutine(DelayedDeactivation());
    }

    private void OnEnable()
    {
        _pausePanel = FindObjectOfType<PausePanel>();
        if (_pausePanel != null)
            _pausePanel.OnShowDrawing += HandleShow;
        if (MonoSingleton<ServerCommsManager>.Instance != null)
        {
            MonoSingleton<ServerCommsManager>.Instance.OnSavePaintingFailed += HandlePaintingFailed;
            MonoSingleton<ServerCommsManager>.Instance.OnSavePaintingSuccess += HandlePaintingSuccess;
        }
    }

    private void OnDisable()
    {
        if (_pausePanel != null)
            _pausePanel.OnShowDrawing -= HandleShow;
        if (MonoSingleton<ServerCommsManager>.Instance != null)
        {
            MonoSingleton<ServerCommsManager>.Instance.OnSavePaintingFailed -= HandlePaintingFailed;
            MonoSingleton<ServerCommsManager>.Instance.OnSavePaintingSuccess -= HandlePaintingSuccess;
        }
    }

    /// <summary>
    /// Only logs the code and message; nothing is shown to the player.
    /// </summary>
    private void HandlePaintingFailed(object sender, ResponseErrorArgs args)
    {
        Debug.Log(args.ErrorCode);
        Debug.Log(args.ErrorMessage);
    }

    /// <summary>
    /// Inserting at index 0 puts the newest painting first in the player's list.
    /// </summary>
    private void HandlePaintingSuccess(object sender, SavePaintingArgs args)
    {
        MonoSingleton<PlayerDataManager>.Instance.DrawingList.Insert(0, args.PaintName);
        galleryPanel.AddNewDrawing(args.PaintName);
    }

    public bool showScreenNow;

    // To avoid the weird delay of canvas activation on first load
    private IEnumerator DelayedDeactivation()
    {
        yield return new WaitForSeconds(0.1f);
        drawingContainer.SetActive(false);
    }

    public void HandleShow()
    {
        ShowDrawingScreen();
    }

    /// <summary>
    /// Ignored while any transition runs. The flag is set here, before the coroutine's first yield,
    /// so a second call in the same frame is also ignored.
    /// </summary>
    public void ShowDrawingScreen()
    {
        if (!transitioning)
        {
            transitioning = true;
            StartCoroutine(StartShowDrawingCoroutine());
        }
    }

    private IEnumerator StartShowDrawingCoroutine()
    {
        // Start the Canvas hiding
        levelCanvases = FindObjectsOfType<Canvas>();

        // Start the camera transition
        mainCamera = Camera.main.GetComponent<GameCamera>();
        mainCamera.SetTransitionById("DRAWING");
        yield return mainCamera.cameraTransition.TransitionOut();

        // Runs only after the main camera's fade out completes. It acts on the canvases captured
        // at the start of this coroutine, so canvases created later are neither hidden nor
        // restored.
        HideLevelCanvases();
        mainCamera.gameObject.SetActive(false);

        drawingContainer.SetActive(true);

        // Waits one frame after activating the container before changing its children and the pad.
        yield return new WaitForEndOfFrame();

        gallerySection.SetActive(false);

        drawPad.gameObject.SetActive(true);

        // Highlights size sprite 1 regardless of startintSize.
        for (int i = 0; i < sizeSelectionSpriteList.Count; i++)
        {
            if (i == 1)
            {
                sizeSelectionSpriteList[i].SetActive(true);
            }
            else
            {
                sizeSelectionSpriteList[i].SetActive(false);
            }
        }

        drawPad.OnClickSize(startintSize);
        drawPad.OnClickColor(startingColor);
        drawPad.OnClickPen(startingTool);
        drawPad.OnClickTool(startingTexture);
        drawPad.ClearCanvasHistory();

        drawingCamera.SetTransitionById("DRAWING");
        drawingCamera.gameObject.SetActive(true);
        // _Cutoff is set to 1 before TransitionIn here, while the hide and gallery paths set 0
        // before TransitionOut, so each fade starts from a fixed value.
        drawingCamera.cameraTransition.transitionMaterial.SetFloat("_Cutoff", 1);
        yield return drawingCamera.cameraTransition.TransitionIn();
        transitioning = false;
    }

    public void HideDrawingScreen()
    {
        if (!transitioning)
        {
            OnDrawingClosed.SafeInvoke();
            transitioning = true;
            StartCoroutine(StartHideDrawingCoroutine());
        }
    }

    /// <summary>
    /// Reverses the show sequence and leaves the container with drawingSection active and the
    /// gallery hidden, so the next show starts on the pad. It relies on mainCamera and
    /// levelCanvases set by an earlier show.
    /// </summary>
    private IEnumerator StartHideDrawingCoroutine()
    {
        drawingCamera.SetTransitionById("DRAWING");
        drawingCamera.gameObject.SetActive(true);
        drawingCamera.cameraTransition.transitionMaterial.SetFloat("_Cutoff", 0);
        yield return drawingCamera.cameraTransition.TransitionOut();

        gallerySection.SetActive(false);
        drawingSection.SetActive(true);

        yield return new WaitForEndOfFrame();

        ShowLevelCanvases();

        drawingContainer.SetActive(false);

        mainCamera.SetTransitionById("DRAWING");
        mainCamera.gameObject.SetActive(true);
        yield return mainCamera.cameraTransition.TransitionIn();
        transitioning = false;

        if (shouldUpdatePropManager)
        {
            DrawingPropsManager drawingPropsManager = FindObjectOfType<DrawingPropsManager>();

            if (drawingPropsManager != null)
            {
                drawingPropsManager.SetDrawingOnProps();
            }

            shouldUpdatePropManager = false;
        }
    }

    /// <summary>
    /// Asks for confirmation only when the pad has content. The dialogue callback calls
    /// HideDrawingScreen, which still checks the transitioning flag.
    /// </summary>
    public void ShowClosePopup()
    {
        if (drawPad.HasDrawing())
        {
            MonoSingleton<PopupManager>.Instance.ShowDialogue(ScriptLocalization.Get("UI/Drawing/CLOSE_WARNING"), () => { HideDrawingScreen(); });
        }
        else
        {
            HideDrawingScreen();
        }
    }

    /// <summary>
    /// Checks transitioning only at this point. When a confirmation dialogue is shown, the
    /// coroutine starts from its callback without checking again.
    /// </summary>
    public void OpenGallery()
    {
        if (!transitioning)
        {
            if (drawPad.HasDrawing())
            {
                MonoSingleton<PopupManager>.Instance.ShowDialogue(ScriptLocalization.Get("UI/Drawing/CLOSE_WARNING"), () => { StartOpenGalleryCoroutine(); });
            }
            else
            {
                StartOpenGalleryCoroutine();
            }
        }
    }

    private void StartOpenGalleryCoroutine()
    {
        StartCoroutine(OpenGalleryCoroutine());
    }

    /// <summary>
    /// Clears the pad history and disables the pad and drawing section while the screen is faded
    /// out, then loads the player's gallery before fading back in.
    /// </summary>
    private IEnumerator OpenGalleryCoroutine()
    {
        transitioning = true;
        drawingCamera.SetTransitionById("DRAWING");
        drawingCamera.cameraTransition.transitionMaterial.SetFloat("_Cutoff", 0);
        yield return drawingCamera.cameraTransition.TransitionOut();

        drawPad.ClearCanvasHistory();

        drawingSection.SetActive(false);
        drawPad.gameObject.SetActive(false);

        gallerySection.SetActive(true);
        galleryPanel.LoadPlayerGallery();

        yield return drawingCamera.cameraTransition.TransitionIn();
        transitioning = false;
    }

    public void CloseGallery()
    {
        if (!transitioning)
        {
            StartCoroutine(CloseGalleryCoroutine());
        }
    }

    private IEnumerator CloseGalleryCoroutine()
    {
        transitioning = true;
        drawingCamera.SetTransitionById("DRAWING");
        drawingCamera.cameraTransition.transitionMaterial.SetFloat("_Cutoff", 0);
        yield return drawingCamera.cameraTransition.TransitionOut();

        drawingSection.SetActive(true);
        drawPad.gameObject.SetActive(true);

        gallerySection.SetActive(false);

        yield return drawingCamera.cameraTransition.TransitionIn();
        transitioning = false;
    }

    /// <summary>
    /// An entry can compare equal to null if its canvas was destroyed since capture. drawingCanvas
    /// is skipped in the loop and set explicitly after it.
    /// </summary>
    private void HideLevelCanvases()
    {
        for (int i = 0; i < levelCanvases.Length; i++)
        {
            if (levelCanvases[i] != null && levelCanvases[i] != drawingCanvas)
            {
                levelCanvases[i].enabled = false;
            }
        }
        drawingCanvas.enabled = true;
    }

    private void ShowLevelCanvases()
    {
        for (int i = 0; i < levelCanvases.Length; i++)
        {
            if (levelCanvases[i] != null && levelCanvases[i] != drawingCanvas)
            {
                levelCanvases[i].enabled = true;
            }
        }
        drawingCanvas.enabled = false;
    }

    /// <summary>
    /// The texture is taken before the history is cleared, and OnDrawingSaved fires only after the
    /// gallery switch has been requested.
    /// </summary>
    public void SaveDrawing()
    {
        var texture = drawPad.SaveMesh();
        drawPad.ClearCanvasHistory();
        OpenGallery();
        OnDrawingSaved.SafeInvoke(texture);
    }

    /// <summary>
    /// Highlights only the sprite whose list index equals size. For example, size 2 activates
    /// element 2 and hides the rest, while a size outside the list hides them all.
    /// </summary>
    public void OnClickSize(int size)
    {
        for (int i = 0; i < sizeSelectionSpriteList.Count; i++)
        {
            if (i == size)
            {
                sizeSelectionSpriteList[i].SetActive(true);
            }
            else
            {
                sizeSelectionSpriteList[i].SetActive(false);
            }
        }
    }
}
