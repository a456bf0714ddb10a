/*
 * Shows a danger banner whose text and glow copies always carry the same string, and which
 * destroys itself once its attached PlayableDirector stops playing.
 */
using TMPro;
using UnityEngine.Playables;

namespace GameCore
{
    public class UIDanger : AgsBehaviour
    {
        private TMP_Text _text;
        private TMP_Text _textGlow;
        private PlayableDirector _director;

        public TMP_Text text => this.FindChild(ref this._text);
        /// <summary>
        /// The glow text is searched for under the main text object, not under this one.
        /// </summary>
        public TMP_Text textGlow => text.FindChild(ref this._textGlow);
        public PlayableDirector director => this.GetComponent(ref this._director);

        public void SetText(string v)
        {
            this.text.SetText(v);
            this.textGlow.SetText(v);
        }

        private void Awake()
        {
            this.director.stopped += p =>
            {
                this.DestroyGameObject();
            };
        }
    }
}
