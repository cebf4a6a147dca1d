/*
 * Persistent music player with two modes. One plays a single looping track chosen by EMusic. The
 * other loops a background bed and plays tile clips one after another, with a pause between them.
 * PlayMusic and StopMusic move the mixer between the "BackgroundMusic" and "TiledMusic" snapshots,
 * and starting new music cancels a pending delayed stop. Loading any scene whose name contains
 * "Level" restarts the tiled music.
 */
using System.Collections;
using TelneRen.Utils;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;

public class MusicManager : MonoBehaviour
{
    private static MusicManager _instance = null;
    /// <summary>
    /// Uses a MusicManager already in the scene, or else instantiates the "Prefabs/MusicManager"
    /// resource.
    /// </summary>
    public static MusicManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = GameObject.FindObjectOfType<MusicManager>();
                if (_instance == null)
                {
                    _instance = (GameObject.Instantiate(Resources.Load("Prefabs/MusicManager")) as GameObject).GetComponent<MusicManager>();
                }
            }
            return _instance;
        }
    }

    void Awake()
    {
        GameObject.DontDestroyOnLoad(this.gameObject);
        // musicTiles must be assigned before Awake, since the index sequence is sized from its
        // length.
        this.tileIndex = new UniqueRandomSequence(this.musicTiles.Length);
        _instance = this;
    }

    void OnEnable()
    {
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    private void OnDisable()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    public void PlayMusic(EMusic music)
    {
        // Requesting the current track again leaves it playing instead of restarting it.
        if (music == this.currentMusic) { return; }

        // Cancels a stop in progress so its delayed Stop cannot cut off the new clip.
        if(this.stopMusicCoroutine != null)
        {
            StopCoroutine(this.stopMusicCoroutine);
            this.stopMusicCoroutine = null;
        }

        this.currentMusic = music;

        // musicClips is indexed by the enum's integer value, so its order must match EMusic.
        this.musicAudioSource.clip = this.musicClips[(int)this.currentMusic];
        this.musicAudioSource.loop = true;
        this.musicAudioSource.PlayDelayed(0.5f);

        this.audioMixer.FindSnapshot("BackgroundMusic").TransitionTo(0.5f);
    }

    public bool IsMusicPlaying(EMusic music)
    {
        return music == this.currentMusic;
    }

    public void StopMusic()
    {
        if(this.stopMusicCoroutine != null)
        {
            StopCoroutine(this.stopMusicCoroutine);
        }

        // The source stops after 2 seconds, the same time the snapshot transition below takes to
        // finish.
        this.stopMusicCoroutine = StopMusicCoroutine(2.0f);
        StartCoroutine(this.stopMusicCoroutine);

        this.audioMixer.FindSnapshot("TiledMusic").TransitionTo(2.0f);

        // Cleared at once, so calling PlayMusic with the same track during the delay starts it
        // again.
        this.currentMusic = EMusic.None;
    }

    IEnumerator StopMusicCoroutine(float delay)
    {
        yield return new WaitForSeconds(delay);
        this.musicAudioSource.Stop();
    }

    public void PlayTiledMusic()
    {
        this.StopTiledMusic();
        this.tiledMusicCoroutine = PlayTiledMusicCoroutine();
        StartCoroutine(this.tiledMusicCoroutine);
    }

    public void StopTiledMusic()
    {
        if (this.tiledMusicCoroutine != null)
        {
            StopCoroutine(this.tiledMusicCoroutine);
            this.tiledMusicCoroutine = null;
        }

        // The bed is not stopped; with looping off it ends after its current pass.
        this.tiledMusicBedAudioSource.loop = false;
    }

    IEnumerator PlayTiledMusicCoroutine()
    {
        this.audioMixer.FindSnapshot("TiledMusic").TransitionTo(0.5f);

        this.tiledMusicBedAudioSource.clip = this.tiledMusicBed;
        this.tiledMusicBedAudioSource.Play();
        this.tiledMusicBedAudioSource.loop = true;

        while (true)
        {
            this.tiledMusicAudioSource.clip = this.musicTiles[this.tileIndex.NextValue];
            this.tiledMusicAudioSource.Play();

            // For example, a 12-second tile with the default 5-second pause starts the next tile
            // 17 seconds after this one.
            yield return new WaitForSeconds(this.tiledMusicAudioSource.clip.length);
            yield return new WaitForSeconds(this.tiledMusicTilePause);
        }
    }

    void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (scene.name.Contains("Level"))
        {
            this.PlayTiledMusic();
        }
    }

    [SerializeField]
    AudioMixer audioMixer;

    [SerializeField]
    AudioClip[] musicClips;

    [SerializeField]
    AudioClip[] musicTiles;
    [SerializeField]
    AudioClip tiledMusicBed;

    [SerializeField]
    float tiledMusicTilePause = 5.0f;

    [SerializeField]
    AudioSource tiledMusicAudioSource;
    [SerializeField]
    AudioSource tiledMusicBedAudioSource;
    [SerializeField]
    AudioSource musicAudioSource;

    EMusic currentMusic = EMusic.None;
    UniqueRandomSequence tileIndex;

    IEnumerator playMusicCoroutine;
    IEnumerator stopMusicCoroutine;
    IEnumerator tiledMusicCoroutine;
}
