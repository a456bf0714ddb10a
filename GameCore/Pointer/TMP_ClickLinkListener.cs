/*
 * When this TextMeshPro text is clicked through the EventSystem, finds the link tag under the
 * pointer using the press camera and passes that link's ID string to InvokeListeners; clicks that
 * hit no link are ignored.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

namespace GameCore
{
    public class TMP_ClickLinkListener : ListenerComponent<string>, IPointerClickHandler
    {
        TMP_Text _text = default;
        TMP_Text text => this.GetComponent(ref _text);

        public void OnPointerClick(PointerEventData eventData)
        {
            int linkIndex = TMP_TextUtilities.FindIntersectingLink(text, eventData.position, eventData.pressEventCamera);
            if (linkIndex != -1)
            { // was a link clicked?
                TMP_LinkInfo linkInfo = text.textInfo.linkInfo[linkIndex];
                InvokeListeners(linkInfo.GetLinkID());
            }
        }
    }
}
