/*
 * Component holding a text string, requiring an Image on its GameObject.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GameCore
{
    [RequireComponent(typeof(Image))]
    public class ImageText : MonoBehaviour
    {
        public string text;
    }
}
