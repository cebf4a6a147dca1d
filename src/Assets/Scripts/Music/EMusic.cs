/// <summary>
/// Music of MusicManager; each value indexes MusicManager.musicClips
/// </summary>
public enum EMusic
{
    None = -1,
    IntroMusic,
    HomeMusic,
    BattleMusic
}
