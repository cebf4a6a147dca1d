/*
 * Turns a level object into a display for the player's drawing: touching it with the Player opens
 * the scene's Drawing tool, and a saved texture becomes this object's sprite. Each prop registers
 * itself with the level's DrawingPropsManager on Awake so the manager can also assign sprites to
 * it. Once a drawing has been saved, later trigger entries are ignored.
 */
using UnityEngine;

public class DrawingLevelProp : MonoBehaviour
{
    [HideInInspector] public SpriteRenderer image;

    private Drawing _drawing;
    private bool savedImage;

    private void Awake()
    {
        image = GetComponent<SpriteRenderer>();

        // Requires an object tagged LevelManager that carries a DrawingPropsManager to exist when
        // this prop wakes.
        GameObject.FindWithTag("LevelManager").GetComponent<DrawingPropsManager>().AddDrawingProp(this);
    }

    private void OnTriggerEnter(Collider other)
    {
        if (!savedImage)
        {
            if (other.CompareTag("Player"))
            {
                ShowDrawing();

                SubscribeEvents();
            }
        }
    }

    private void ShowDrawing()
    {
        if(_drawing == null)
        {
            _drawing = FindObjectOfType<Drawing>();
        }

        if (_drawing != null)
        {
            _drawing.HandleShow();
        }
    }

    private void SubscribeEvents()
    {
        if(_drawing != null)
        {
            _drawing.OnDrawingSaved += OnDrawingSaved;
            _drawing.OnDrawingClosed += OnDrawingClosed;
        }
    }

    private void UnsuscribeEvents()
    {
        if (_drawing != null)
        {
            _drawing.OnDrawingSaved -= OnDrawingSaved;
            _drawing.OnDrawingClosed -= OnDrawingClosed;
        }
    }

    private void OnDrawingSaved(Texture2D newDrawing)
    {
        if (newDrawing != null)
        {
            image.sprite = Sprite.Create(newDrawing, new Rect(0, 0, newDrawing.width, newDrawing.height), new Vector2(0.5f, 0.5f));

            savedImage = true;
        }
    }

    private void OnDrawingClosed()
    {
        // Handlers are removed only when the drawing closes, so a save alone keeps this prop
        // subscribed until then.
        UnsuscribeEvents();
    }
}
