/*
 * Lets a UI element drag another panel around the screen and shows a custom cursor while the
 * pointer is over it; the drag events move the assigned panel rather than this object.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class DragMove : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IDragHandler
{
    public RectTransform panel; 
    public Texture2D moveCursorImg;

    private int isLeftOrRight;
    // Start is called before the first frame update
    void Start()
    {
        
    }
    public void OnPointerEnter(PointerEventData eventData)
    {
        // The cursor hotspot is placed at pixel (8, 8) of the cursor image, so the pointer's
        // active point is 8 pixels in from its top-left corner.
        Cursor.SetCursor(moveCursorImg, Vector2.one * 8, CursorMode.Auto);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (panel == null) return;
        Vector2 moveDelta = eventData.delta;
        // Each drag event adds the pointer's movement since the last event and keeps z, so the
        // panel moves exactly as far as the pointer did.
        panel.position += new Vector3(moveDelta.x, moveDelta.y, 0);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        
    }
}
