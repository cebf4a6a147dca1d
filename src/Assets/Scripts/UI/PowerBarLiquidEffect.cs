/*
 * Scrolls two side-by-side liquid images leftward to fake a flowing fill in a power bar, moving
 * each one behind the other once it has fully scrolled out.
 */
using UnityEngine;

public class PowerBarLiquidEffect : MonoBehaviour
{
    public RectTransform image1;
    public RectTransform image2;
    
    /// <summary>
    /// Scroll speed in UI units per second, picked again between 15 and 20 each time an image
    /// wraps.
    /// </summary>
    float speed;

    public bool reset;

    void Start()
    {
        speed = Random.Range(15.0f, 20.0f);
    }

    private void OnEnable()
    {
        // When reset is set, enabling the component stretches the rect to fill its anchors
        // exactly.
        if(reset)
        {
            RectTransform rectTransform = GetComponent<RectTransform>();
            rectTransform.offsetMax = Vector2.zero;
            rectTransform.offsetMin = Vector2.zero;
        }
    }

    void Update()
    {
        image1.anchoredPosition = new Vector2(image1.anchoredPosition.x - (speed * Time.deltaTime), image1.anchoredPosition.y);
        image2.anchoredPosition = new Vector2(image2.anchoredPosition.x - (speed * Time.deltaTime), image2.anchoredPosition.y);

        // Once an image has moved a full width past zero, it is placed right after the other; with
        // width 100 and image2 at x 0, image1 goes to x 100.
        if(image1.anchoredPosition.x < -image1.sizeDelta.x)
        {
            image1.anchoredPosition = new Vector2(image2.anchoredPosition.x + image2.sizeDelta.x, image1.anchoredPosition.y);
            speed = Random.Range(15.0f, 20.0f);
        }

        if (image2.anchoredPosition.x < -image2.sizeDelta.x)
        {
            image2.anchoredPosition = new Vector2(image1.anchoredPosition.x + image1.sizeDelta.x, image2.anchoredPosition.y);
            speed = Random.Range(15.0f, 20.0f);
        }
    }
}
