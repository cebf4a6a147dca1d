/*
 * Turns a Collectible pickup into currency: when OnCollect fires with a player, value is added to
 * PlayerDataManager's CurrencyAmount, collectedClip plays through audioMixerGroup, and the coin
 * hides and deactivates itself.
 */
using UnityEngine;
using TelneRen.Audio;
using TelneRen.Utils;
using UnityEngine.Audio;

namespace Gallanix.PlatformSystem
{
    [RequireComponent(typeof(Collectible))]
    public class Coin : MonoBehaviour
    {
        public int value;

        public AudioClip collectedClip;
        public AudioMixerGroup audioMixerGroup;

        private Collectible _cachedCollectible;
        private AudioManager.AudioSourceOption[] _audioSourceOptions;

        private void Awake()
        {
            _cachedCollectible = GetComponent<Collectible>();
            // Built once, so every pickup reuses the same option array that routes the clip to
            // audioMixerGroup.
            _audioSourceOptions = new AudioManager.AudioSourceOption[]
            {
                AudioManager.AudioSourceOption.Output(audioMixerGroup)
            };

		}

		private void OnEnable()
        {
            // Subscribed only while enabled; deactivating on collect unsubscribes, so the same
            // coin cannot add its value twice.
            _cachedCollectible.OnCollect += CollectEvent;
        }

        private void OnDisable()
        {
            _cachedCollectible.OnCollect -= CollectEvent;
        }

        public void CollectEvent(Player player)
        {
            // A null player, which a Tongue collider without a Player parent can produce, collects
            // nothing.
            if (player != null)
            {
                MonoSingleton<PlayerDataManager>.Instance.CurrencyAmount += value;

                var audioManager = MonoSingleton<AudioManager>.Instance;

                audioManager.PlayAudioClip(collectedClip, _audioSourceOptions);

                transform.GetChild(0).GetComponent<SpriteRenderer>().enabled = false;

                gameObject.SetActive(false);
            }
        }
    }
}
