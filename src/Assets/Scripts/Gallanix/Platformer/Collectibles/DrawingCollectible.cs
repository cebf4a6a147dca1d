/*
 * Unlocks the current level's picture when collected. It sets that level's character to '1' in the
 * levelPicturesEnabled string, shows the Drawing screen if one exists and saves the session, then
 * hides and deactivates itself. The level number is the part of the scene name after its first
 * '-'.
 */
using System.Text;
using UnityEngine;
using TelneRen.Audio;
using TelneRen.Utils;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;

namespace Gallanix.PlatformSystem
{
    [RequireComponent(typeof(Collectible))]
    public class DrawingCollectible : MonoBehaviour
    {
        public AudioClip collectedClip;

        public AudioMixerGroup audioMixerGroup;

        private Collectible _cachedCollectible;
        private AudioManager.AudioSourceOption[] _audioSourceOptions;

        private void Awake()
        {
            _cachedCollectible = GetComponent<Collectible>();
            _audioSourceOptions = new AudioManager.AudioSourceOption[]
            {
               AudioManager.AudioSourceOption.Output(audioMixerGroup)
            };
        }

        private void OnEnable()
        {
            _cachedCollectible.OnCollect += CollectEvent;
        }

        private void OnDisable()
        {
            _cachedCollectible.OnCollect -= CollectEvent;
        }

        public void CollectEvent(Player player)
        {
            // Example: a scene named Level-3 splits into "Level" and "3", giving level 3. This
            // parse runs before the null player check.
            int level = int.Parse(SceneManager.GetActiveScene().name.Split('-')[1]);

            if (player != null)
            {
                var stringBuilder = new StringBuilder(MonoSingleton<SaveStateManager>.Instance.PlayerSessionData.levelPicturesEnabled);

                // Pads with '0' so that index level exists. For example, "01" at level 3 becomes
                // "0100" and then "0101" below. Characters for other levels are kept.
                while (stringBuilder.Length < level+1)
                {
                    stringBuilder.Append('0');
                }

                stringBuilder[level] = '1';

                MonoSingleton<SaveStateManager>.Instance.PlayerSessionData.levelPicturesEnabled = stringBuilder.ToString();

                Drawing drawing = FindObjectOfType<Drawing>();

                if (drawing != null)
                {
                    drawing.shouldUpdatePropManager = true;
                    drawing.ShowDrawingScreen();
                }

                // When connected, saves to the server and locally; otherwise saves only locally.
                // The flag passed to SaveLocally differs between the two cases.
                if (MonoSingleton<ConnectivityManager>.Instance.IsConnected())
                {
                    MonoSingleton<SaveStateManager>.Instance.SaveToServer();
                    MonoSingleton<SaveStateManager>.Instance.SaveLocally(false);
                }
                else
                {
                    MonoSingleton<SaveStateManager>.Instance.SaveLocally(true);
                }

                transform.GetChild(0).GetComponent<SpriteRenderer>().enabled = false;

                gameObject.SetActive(false);
            }
        }
    }
}
