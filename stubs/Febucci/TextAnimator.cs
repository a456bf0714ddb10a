// Stand-in for Febucci Text Animator (Febucci.UI): TextAnimator_TMP holds the text of the TMP_Text beside it;
// the typewriter (Febucci.UI.Core.TypewriterCore) reveals it letter by letter on the frame loop and fires its events.
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace Febucci.UI
{
	public class TextAnimator_TMP : MonoBehaviour
	{
		TMP_Text tmp => GetComponent<TMP_Text>();

		// Characters from this index on are hidden until a typewriter shows them.
		internal int firstHiddenCharacter;

		public string textFull
		{
			get => tmp?.text ?? "";
			set
			{
				if (tmp != null)
					tmp.text = value;
			}
		}

		public int CharactersCount => tmp?.GetParsedText().Length ?? 0;

		public int maxVisibleCharacters
		{
			get => tmp?.maxVisibleCharacters ?? 0;
			set
			{
				if (tmp != null)
					tmp.maxVisibleCharacters = value;
			}
		}

		public void SetText(string text, bool hideText)
		{
			textFull = text;
			firstHiddenCharacter = hideText ? 0 : CharactersCount;
		}

		public void AppendText(string text, bool hideText)
		{
			var shown = CharactersCount;
			textFull += text;
			firstHiddenCharacter = hideText ? shown : CharactersCount;
		}
	}

	public class TypewriterByCharacter : Core.TypewriterCore
	{
		public float waitForNormalChars = 0.03f;

		protected override float WaitFor(char c) => waitForNormalChars;
	}
}

namespace Febucci.UI.Core
{
	public abstract class TypewriterCore : MonoBehaviour
	{
		public UnityEvent<char> onCharacterVisible = new();

		public bool isShowingText { get; private set; }

		TMP_Text tmp => GetComponent<TMP_Text>();
		TextAnimator_TMP textAnimator => GetComponent<TextAnimator_TMP>();

		string parsedText = "";
		int shownCharacters;
		float wait;

		protected abstract float WaitFor(char c);

		public void ShowText(string text)
		{
			if (textAnimator != null)
				textAnimator.SetText(text ?? "", true);
			else if (tmp != null)
				tmp.text = text ?? "";
			StartShowingText();
		}

		public void StartShowingText()
		{
			parsedText = tmp?.GetParsedText() ?? "";
			shownCharacters = textAnimator?.firstHiddenCharacter ?? 0;
			wait = 0;
			Reveal();
		}

		public void StartDisappearingText()
		{
			isShowingText = false;
			if (tmp != null)
				tmp.maxVisibleCharacters = 0;
		}

		void Update()
		{
			if (!isShowingText)
				return;
			wait -= Time.unscaledDeltaTime;
			Reveal();
		}

		public void SkipTypewriter()
		{
			wait = float.NegativeInfinity;
			Reveal();
		}

		// Shows every character whose wait is over; the text is done when all are shown.
		void Reveal()
		{
			while (wait <= 0 && shownCharacters < parsedText.Length)
			{
				var c = parsedText[shownCharacters++];
				if (tmp != null)
					tmp.maxVisibleCharacters = shownCharacters;
				onCharacterVisible.Invoke(c);
				wait += WaitFor(c);
			}
			isShowingText = shownCharacters < parsedText.Length;
		}
	}
}
