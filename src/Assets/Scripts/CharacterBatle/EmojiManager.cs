/*
 * Loads the emoji prefab once into a shared static field, then instantiates a copy and fills its
 * Emoji component from the given product data.
 */
using UnityEngine;
using TelneRen.Utils;

namespace Gallanix.BattleSystem
{
	public class EmojiManager: MonoBehaviour
	{
		public static GameObject EmojiObject;

	    public static Emoji CreateEmojiFromProductData( ProductData productData )
	    {
			if ( EmojiObject == null)
			{
				EmojiObject = Resources.Load<GameObject>("Prefabs/Emoji");	
			}
			
			var emoji = Instantiate( EmojiObject ).GetComponent<Emoji>();
			emoji.SetValues( productData );

			return emoji;
	    }
	}
}
