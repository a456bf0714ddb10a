using UnityEngine;
using UnityEngine.UI;

namespace GameCore
{
    /// <summary>
    /// Helpers on UI graphics and layout components.
    /// </summary>
    public static class UIGraphicExtension
    {
        public static void SetSprite(this Image image, Sprite sprite)
        {
            if (image) image.sprite = sprite;
        }

        public static void SetColor(this Graphic graphic, Color color)
        {
            if (graphic) graphic.color = color;
        }

        public static void SetAlpha(this Graphic graphic, float alpha)
        {
            if (graphic) graphic.color = graphic.color.SetA(alpha);
        }

        public static void SetLayoutElementMinWidth(this Component c, float minWidth) => c.GetOrAddComponent<LayoutElement>().minWidth = minWidth;

        public static void SetLayoutGroupChildForceExpand(this HorizontalOrVerticalLayoutGroup group, bool width, bool height)
        {
            group.childForceExpandWidth = width;
            group.childForceExpandHeight = height;
        }
    }
}
