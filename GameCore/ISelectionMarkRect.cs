/*
 * Supplies the RectTransform and the text used for a selection mark.
 */
using UnityEngine;

namespace GameCore
{
    public interface ISelectionMarkRect
    {
        RectTransform GetSelectionMarkRect();
        string GetSelectionMarkText();
    }
}
