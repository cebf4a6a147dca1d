/*
 * Shows a grid of drawing frames, which are pooled DrawingCanvas objects. The player gallery uses
 * five frames with the easel shown; the random gallery uses fifteen. Online, images are downloaded
 * from the drawing server. Offline, they are read from per-user folders under
 * persistentDataPath/Drawings. SetFrameCount creates canvasList, so it runs before any load. Loads
 * run as coroutines guarded by updatingGallery, and displayedDrawings records what is shown so
 * AddNewDrawing skips repeats.
 */
using Gallanix.ServerComms;
using TelneRen.Extensions;
using TelneRen.Pooling;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TelneRen.Utils;
using System.IO;
using UnityEngine.UI;

public class GalleryPanel : MonoBehaviour
{
    #region properties
    //prefab for canvas used to store and display the drwaing
    public PooledObject drawingCanvasObj;
    public GameObject drawingsHolder;
    public Button playerGalleryButton;
    public Button generalGalleryButton;
    public GameObject caballete;
    public ScrollRect scrollRect;

    Object[] textures;

    /// <summary>
    /// True while a load coroutine runs; LoadImageGallery, LoadOfflineDrawings and
    /// LoadOfflineRandomGallery do nothing while it is set.
    /// </summary>
    bool updatingGallery = false;
    bool loadingOfflineRandom = false;

    Coroutine updateCoroutine;
    /// <summary>
    /// Frames finished in the current online load, whether loaded, failed or blanked;
    /// LoadPlayerGalleryCoroutine waits until this reaches canvasList.Count.
    /// </summary>
    int loadedImages;
    List<DrawingCanvas> canvasList;

    string _drawingPath;
    /// <summary>
    /// Built on first read and cached in _drawingPath.
    /// </summary>
    string DrawingPath
    {
        get
        {
            if (string.IsNullOrEmpty(_drawingPath))
            {
                _drawingPath = Application.persistentDataPath + Path.DirectorySeparatorChar + "Drawings";
            }
            return _drawingPath;
        }
    }

    /// <summary>
    /// Base address for drawing files, taken from GAME_SERVER_URL when set; a folder and the file
    /// name are appended to it.
    /// </summary>
    string drawingUrl = (System.Environment.GetEnvironmentVariable("GAME_SERVER_URL") ?? "http://api.drawings.example/") + "assets/files/games_files/";

    /// <summary>
    /// Cleared at the start of each full load, then filled with each shown name or path.
    /// </summary>
    HashSet<string> displayedDrawings = new HashSet<string>();//to be sure

    #endregion
    #region UnityMethods

    /// <summary>
    /// Used both as the frame count and as the number of paintings requested from the server.
    /// </summary>
    const int RANDOM_IMAGE_COUNT = 15;

    // Use this for initialization
    void Start()
    {
        // Registers the frame prefab with the pool that SetFrameCount spawns from.
        MonoSingleton<PoolManager>.Instance.CreatePoolForPrefab(drawingCanvasObj);
    }

    private void OnEnable()
    {
        // Subscribed only while enabled; OnDisable removes the handler so a disabled panel gets no
        // results.
        if (MonoSingleton<ServerCommsManager>.Instance != null)
        {
            MonoSingleton<ServerCommsManager>.Instance.OnGetRandomPaintingsSuccess += HandleRandomPaintingsReceived;
        }
    }

    void OnDisable()
    {
        if (MonoSingleton<ServerCommsManager>.Instance != null)
        {
            MonoSingleton<ServerCommsManager>.Instance.OnGetRandomPaintingsSuccess -= HandleRandomPaintingsReceived;
        }
    }

    void HandleRandomPaintingsReceived(object sender, RandomPaintingArgs args)
    {
        // The easel is only shown by LoadPlayerGallery, so a late random response is ignored
        // instead of overwriting the player's drawings.
        if (caballete.activeSelf)
        {
            return;
        }

        List<string> fileNames = new List<string>();
        foreach (var drawing in args.PaintingList)
        {
            fileNames.Add(drawing.FileName);
        }

        LoadImageGallery(fileNames);
    }
    #endregion
    #region publicMethods
    /// <summary>
    /// StopAllCoroutines also cancels the untracked downloads and any AddNewDrawing in progress,
    /// and clearing the flag lets the next load start; updateCoroutine is never set back to null,
    /// so after the first load this always runs.
    /// </summary>
    void StopUpdateCoroutine()
    {
        if (updateCoroutine != null)
        {
            StopAllCoroutines();
            updatingGallery = false;
        }
    }

    /// <summary>
    /// Textures and sprites are created with new in the loaders and are released here with Destroy.
    /// The check is the component's enabled flag, not the GameObject's active state, so frames
    /// hidden by SetFrameCount are cleared too.
    /// </summary>
    public void ClearDrawingCanvases()
    {
        for (int i = 0; i < canvasList.Count; i++)
        {
            if (canvasList[i].enabled)
            {
                if (canvasList[i].image.sprite != null)
                {
                    Destroy(canvasList[i].image.sprite.texture);
                    Destroy(canvasList[i].image.sprite);
                }
                canvasList[i].image.sprite = null;
                canvasList[i].image.color = Color.clear;
            }
        }
    }

    public void LoadPlayerGallery()
    {
        // Player view: five frames, easel shown, scrolling locked at the top.
        SetFrameCount(5);
        caballete.SetActive(true);
        scrollRect.verticalNormalizedPosition = 1;
        scrollRect.vertical = false;
        StopUpdateCoroutine();
        ClearDrawingCanvases();

        // Online, it loads the names in the player's DrawingList; offline, it loads the files in
        // the player's own folder.
        if (MonoSingleton<ConnectivityManager>.Instance.IsConnected())
        {
            LoadImageGallery(MonoSingleton<PlayerDataManager>.Instance.DrawingList);
        }
        else
        {
            LoadOfflinePlayerGallery();
        }

        // The active tab's button is enlarged to mark it.
        playerGalleryButton.transform.localScale = Vector3.one * 1.2f;
        generalGalleryButton.transform.localScale = Vector3.one * 1;
    }

    public void LoadRandomGallery()
    {
        SetFrameCount(RANDOM_IMAGE_COUNT);
        caballete.SetActive(false);
        scrollRect.vertical = true;
        StopUpdateCoroutine();
        ClearDrawingCanvases();
        if (MonoSingleton<ConnectivityManager>.Instance.IsConnected())
        {
            // Results come back through OnGetRandomPaintingsSuccess and go to
            // HandleRandomPaintingsReceived.
            MonoSingleton<ServerCommsManager>.Instance.GetRandomPaintings(MonoSingleton<PlayerDataManager>.Instance.userId.ToString(), RANDOM_IMAGE_COUNT);
        }
        else
        {
            LoadOfflineRandomGallery();
        }

        playerGalleryButton.transform.localScale = Vector3.one * 1;
        generalGalleryButton.transform.localScale = Vector3.one * 1.2f;
    }

    public void LoadOfflinePlayerGallery()
    {
        // For example, userId 42 gives persistentDataPath/Drawings/42; if that folder is missing,
        // nothing loads and the frames stay cleared.
        string playerDrawingPath = Application.persistentDataPath + Path.DirectorySeparatorChar + "Drawings" + Path.DirectorySeparatorChar + MonoSingleton<PlayerDataManager>.Instance.userId;

        if (Directory.Exists(playerDrawingPath))
        {
            string[] pathArr = Directory.GetFiles(playerDrawingPath);
            LoadOfflineDrawings(new List<string>(pathArr));
        }
    }

    public void LoadOfflineRandomGallery()
    {
        if (!updatingGallery)
        {
            updatingGallery = true;
            updateCoroutine = StartCoroutine(LoadOfflineRandomGalleryCoroutine());
        }
    }

    /// <summary>
    /// Gathers file paths folder by folder, yielding a frame between folders, and stops once there
    /// are at least as many as frames. Example: 15 frames with folders of 10 and 8 files gives 18
    /// paths; after the shuffle the first 15 are shown.
    /// </summary>
    IEnumerator LoadOfflineRandomGalleryCoroutine()
    {
        string dirPath = Application.persistentDataPath + Path.DirectorySeparatorChar + "Drawings";
        List<string> drawingPathList = new List<string>();
        if (Directory.Exists(dirPath))
        {
            string[] subDirPathArr = Directory.GetDirectories(dirPath);

            foreach (string subDirPath in subDirPathArr)
            {
                drawingPathList.AddRange(Directory.GetFiles(subDirPath));
                if (drawingPathList.Count >= canvasList.Count)
                {
                    break;
                }

                yield return null;
            }

            drawingPathList.Shuffle();
            // updatingGallery stays true here; the inner coroutine clears it when it ends.
            updateCoroutine = StartCoroutine(LoadOfflineDrawingsCoroutine(drawingPathList));
        }
    }

    void LoadOfflineDrawings(List<string> drawingPathList)
    {
        if (!updatingGallery)
        {
            updatingGallery = true;
            updateCoroutine = StartCoroutine(LoadOfflineDrawingsCoroutine(drawingPathList));
        }
    }

    /// <summary>
    /// Decodes one file per Unity frame, and blanks any frame past the end of the list.
    /// </summary>
    IEnumerator LoadOfflineDrawingsCoroutine(List<string> drawingPathList)
    {
        displayedDrawings.Clear();

        for (int i = 0; i < canvasList.Count; i++)
        {
            if (i < drawingPathList.Count)
            {

                byte[] fileData = File.ReadAllBytes(drawingPathList[i]);
                // Starting size only; LoadImage resizes the texture to the decoded image.
                Texture2D tex = new Texture2D(800, 600);

                tex.LoadImage(fileData);

                // A white tint shows the sprite unchanged; Color.clear hides an empty frame.
                canvasList[i].image.color = Color.white;
                canvasList[i].image.sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                if (!displayedDrawings.Contains(drawingPathList[i]))
                {
                    displayedDrawings.Add(drawingPathList[i]);
                }

            }
            else
            {
                canvasList[i].image.sprite = null;
                canvasList[i].image.color = Color.clear;
            }

            yield return null;
        }

        updatingGallery = false;
    }

    public void LoadImageGallery(List<string> imageList)
    {
        if (!updatingGallery)
        {
            updatingGallery = true;
            updateCoroutine = StartCoroutine(LoadPlayerGalleryCoroutine(imageList));
        }
    }

    /// <summary>
    /// Starts every download at once, blanks and counts the spare frames, then polls until each
    /// frame has been counted. Example: 5 frames and 3 names give 2 counted at once and 3 as the
    /// downloads finish or fail.
    /// </summary>
    IEnumerator LoadPlayerGalleryCoroutine(List<string> imageList)
    {
        displayedDrawings.Clear();
        loadedImages = 0;

        for (int i = 0; i < canvasList.Count; i++)
        {
            if (i < imageList.Count)
            {
                // Not stored in updateCoroutine, so only StopAllCoroutines can cancel these.
                StartCoroutine(LoadGalleryImage(imageList[i], i));
            }
            else
            {
                canvasList[i].image.sprite = null;
                canvasList[i].image.color = Color.clear;
                loadedImages++;
            }
        }

        while (loadedImages < canvasList.Count)
        {
            yield return null;
        }

        updatingGallery = false;
    }

    IEnumerator LoadGalleryImage(string imagePath, int index)
    {
        Texture2D tex = new Texture2D(800, 600);
        // The folder is the part of the name before the first underscore; for example, "12_a.png"
        // is fetched from base + "12/12_a.png".
        WWW www = new WWW(drawingUrl + imagePath.Split('_')[0] + "/" + imagePath);
        yield return www;
        // A failed frame stays blank, but it is still counted so the waiting loop in
        // LoadPlayerGalleryCoroutine can end.
        if (!string.IsNullOrEmpty(www.error))
        {
            Destroy(tex);
            www.Dispose();
            loadedImages++;
            yield break;
        }
        www.LoadImageIntoTexture(tex);
        www.Dispose();

        canvasList[index].image.color = Color.white;
        canvasList[index].image.sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
        if (!displayedDrawings.Contains(imagePath))
        {
            displayedDrawings.Add(imagePath);
        }

        www = null;
        loadedImages++;
    }

    /// <summary>
    /// The name is recorded before the download starts, so a repeated call does not fetch or insert
    /// it twice.
    /// </summary>
    public void AddNewDrawing(string name)
    {
        if (!displayedDrawings.Contains(name))
        {
            displayedDrawings.Add(name);
            StartCoroutine(AddNewDrawingCoroutine(name));
        }
    }

    IEnumerator AddNewDrawingCoroutine(string name)
    {
        Texture2D tex = new Texture2D(800, 600);
        // The folder is the player's userId, not a prefix taken from the name as in
        // LoadGalleryImage.
        WWW www = new WWW(drawingUrl + MonoSingleton<PlayerDataManager>.Instance.userId.ToString() + "/" + name);
        yield return www;
        www.LoadImageIntoTexture(tex);
        www.Dispose();

        // Moves frames 0–3 down to 1–4, so frame 4's previous image drops out, then places the new
        // drawing in frame 0; this needs at least five frames.
        for (int i = 4; i > 0; i--)
        {
            canvasList[i].image.sprite = canvasList[i - 1].image.sprite;
            canvasList[i].image.color = canvasList[i - 1].image.color;
        }
        canvasList[0].image.color = Color.white;
        canvasList[0].image.sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
    }
    #endregion
    #region privateMethods
    /// <summary>
    /// Existing frames are reused: the first frameCount are shown, the rest hidden, and only the
    /// shortfall is spawned. Example: with 5 frames, asking for 15 spawns 10; returning to 5 hides
    /// 10 without despawning them.
    /// </summary>
    void SetFrameCount(int frameCount)
    {
        if (canvasList == null)
        {
            canvasList = new List<DrawingCanvas>();
        }

        for (int i = 0; i < canvasList.Count; i++)
        {
            if (i < frameCount)
            {
                canvasList[i].gameObject.SetActive(true);
            }
            else
            {
                canvasList[i].gameObject.SetActive(false);
            }
        }
        // Clamped so no frames are spawned when enough already exist.
        int canvasCount = Mathf.Clamp(frameCount - canvasList.Count, 0, int.MaxValue);
        for (int i = 0; i < canvasCount; i++)
        {
            GameObject canvasObj = MonoSingleton<PoolManager>.Instance.Spawn(drawingCanvasObj, this.gameObject).gameObject;
            canvasObj.transform.SetParent(drawingsHolder.transform);
            // SetParent keeps world scale by default, which changes the local scale, so it is
            // reset to one.
            canvasObj.transform.localScale = Vector3.one;
            canvasList.Add(canvasObj.GetComponent<DrawingCanvas>());
        }
    }
    #endregion
}
