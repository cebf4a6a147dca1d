/*
 * Displays one player product as a sprite and an "xN" count. Setting Counter updates the label and
 * dims the image to 40% alpha when the count is 0 or below, restoring full alpha otherwise.
 * SetProductData sets both the stored product and the sprite, so it must run before GetProductData
 * returns anything.
 */
using Gallanix.BattleSystem;
using TelneRen.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Gallanix.LabSystem
{
    public class PlatformProductHolder : OptimizedGameObject
    {
        public Image mainImage;
        public Text counterLabel;
        private int _counter;
        private PlayerProductData productData;

        public int Counter
        {
            get { return _counter; }
            // For example, 3 shows "x3" at full alpha, while 0 or -1 shows "x0" or "x-1" at 0.4
            // alpha; the colour's RGB is kept either way.
            set
            {
                this._counter = value;
                counterLabel.text = string.Format("x{0}", this._counter);
                if (this._counter <= 0)
                {
                    this.mainImage.color = new Color(this.mainImage.color.r, this.mainImage.color.g, this.mainImage.color.b,
                        0.4f);
                    return;
                }

                this.mainImage.color = new Color(this.mainImage.color.r, this.mainImage.color.g, this.mainImage.color.b, 1f);
            }
        }
        
        public PlayerProductData GetProductData()
        {
            return this.productData;
        }

        public void SetProductData(PlayerProductData newProductData)
        {
            this.productData = newProductData;
            this.mainImage.sprite = this.productData.sprite;
        }
    }
}
