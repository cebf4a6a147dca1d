/*
 * Collects every DrawingLevelProp in the level and fills their sprites with the player's drawings
 * fetched from the game server. Start runs this only when the level's flag in the session string
 * is '1'; pressing P also runs it. Each drawing is downloaded by its own coroutine, and the main
 * coroutine waits until one sprite per drawing has arrived before spreading them over the props.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using TelneRen.Utils;

public class DrawingPropsManager : MonoBehaviour
{
    public Sprite spritePH;

    private List<DrawingLevelProp> _drawingProps;
    private List<Sprite> drawingSpriteList;

    private string drawingUrl = (System.Environment.GetEnvironmentVariable("GAME_SERVER_URL") ?? "http://api.game.example/") + "assets/files/games_files/";

    private void Awake()
    {
        _drawingProps = new List<DrawingLevelProp>();
        drawingSpriteList = new List<Sprite>();
    }

    private void Start()
    {
        // The level number is the text after the first '-' in the scene name, e.g. a scene named
        // "Level-3" gives 3.
        int levelNumber = int.Parse(SceneManager.GetActiveScene().name.Split('-')[1]);

        if (string.IsNullOrEmpty(MonoSingleton<SaveStateManager>.Instance.PlayerSessionData.levelPicturesEnabled))
        {
            return;
        }

        // The string holds one character per level index; with "0101" and level 3, index 3 is '1',
        // so the props are filled.
        if(MonoSingleton<SaveStateManager>.Instance.PlayerSessionData.levelPicturesEnabled.Length > levelNumber && MonoSingleton<SaveStateManager>.Instance.PlayerSessionData.levelPicturesEnabled[levelNumber] == '1')
        {
            SetDrawingOnProps();
        }
    }

    private void Update()
    {
        if(Input.GetKeyDown(KeyCode.P))
        {
            SetDrawingOnProps();
        }
    }

    public void SetDrawingOnProps()
    {
        StartCoroutine(SetDrawingOnPropsCoroutine());
    }

    public IEnumerator SetDrawingOnPropsCoroutine()
    {
        if (_drawingProps == null)
        {
            yield break;
        }

        int amountOfDrawings = MonoSingleton<PlayerDataManager>.Instance.DrawingList.Count;

        for (int i = 0; i < amountOfDrawings; i++)
        {
            Debug.Log(MonoSingleton<PlayerDataManager>.Instance.DrawingList[i]);

            StartCoroutine(LoadDrawingOnLevelProp(MonoSingleton<PlayerDataManager>.Instance.DrawingList[i]));

            yield return null;
        }

        // Each load adds exactly one sprite, the placeholder on failure, so this count reaching
        // the drawing count means every load has finished.
        while (drawingSpriteList.Count < amountOfDrawings)
        {
            yield return null;
        }

        if (drawingSpriteList.Count == 0)
        {
            yield break;
        }

        for (int i = 0; i < _drawingProps.Count; i++)
        {
            Debug.Log("Setting up prop: " + i);
            // Sprites are reused round-robin in the order the downloads finished: 5 props and 2
            // sprites give indices 0, 1, 0, 1, 0.
            _drawingProps[i].image.sprite = drawingSpriteList[i % drawingSpriteList.Count];

            yield return null;
        }
    }

    public IEnumerator LoadDrawingOnLevelProp(string imagePath)
    {
        Texture2D tex = new Texture2D(800, 600);
        // The URL is the server base plus the text before the first '_' as a folder, e.g.
        // "12_a.png" is fetched from "12/12_a.png".
        WWW www = new WWW(drawingUrl + imagePath.Split('_')[0] + "/" + imagePath);

        yield return www;

        bool failed = !string.IsNullOrEmpty(www.error);
        www.LoadImageIntoTexture(tex);

        www.Dispose();

        drawingSpriteList.Add(failed ? spritePH : Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f)));

        www = null;
    }

    public void AddDrawingProp(DrawingLevelProp dProp)
    {
        if(_drawingProps == null)
        {
            _drawingProps = new List<DrawingLevelProp>();
        }

        _drawingProps.Add(dProp);
    }
}
