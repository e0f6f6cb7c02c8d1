/*
 * Shows a tooltip panel with this element's text while the pointer hovers over it, and hides the
 * panel when the pointer leaves. On enter, it fills the text, sizes the panel to fit the text plus
 * padding, and places it beside the mouse. If that would run past the right or top screen edge, it
 * moves the panel to the other side of the cursor.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class InfoPanelController : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public GameObject infoPanel;
    public string information;
    public Text infoText;
    public Vector3 offset1 = new Vector3(16, 16, 0);
    public Vector2 padding = new Vector2(10, 5);
    public void OnPointerEnter(PointerEventData eventData)
    {
        if (infoPanel != null)
        {
            if (infoText == null)
            {
                // When no Text is assigned, the first Text found under the panel is stored in the
                // field and reused on later hovers.
                infoText = infoPanel.transform.GetComponentInChildren<Text>();
                if (infoText == null)
                {
                    Debug.LogError("Info panel does not contain a Text component.");
                    return;
                }
            }

            // The panel is activated and given its text before it is measured, so the preferred
            // sizes below reflect the new text.
            infoPanel.SetActive(true);
            infoText.text = information;

            Vector3 targetPosition = Input.mousePosition + offset1;
            RectTransform panelRectTransform = infoPanel.GetComponent<RectTransform>();
            Canvas canvas = panelRectTransform.GetComponentInParent<Canvas>();


            // Padding counts on both sides, so a text 100 wide with padding 10 gives a panel 120
            // wide.
            float textWidth = infoText.preferredWidth + padding.x * 2;
            float textHeight = infoText.preferredHeight + padding.y * 2;

            // 面板大小
            panelRectTransform.sizeDelta = new Vector2(textWidth, textHeight);

            if (targetPosition.x + panelRectTransform.sizeDelta.x > Screen.width)
            {
                // Worked example: with the mouse at x 1900, offset 16 and width 120, the right
                // edge 2036 is past a 1920-wide screen, so x becomes 1916 - 136 = 1780.
                targetPosition.x -= panelRectTransform.sizeDelta.x + offset1.x;
            }

            if (targetPosition.y + panelRectTransform.sizeDelta.y > Screen.height)
            {
                targetPosition.y -= panelRectTransform.sizeDelta.y + offset1.y;
            }

            // The target is in screen pixels, and the panel's pivot decides which corner lands
            // there.
            infoPanel.transform.position = targetPosition;
        }

    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (infoPanel != null)
        {
            // Only hides the panel; the text and size are left as they are until the next hover.
            infoPanel.SetActive(false);
        }
    }
}
