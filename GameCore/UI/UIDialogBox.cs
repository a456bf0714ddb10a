/*
 * Shows dialog lines in a box with a typewriter effect and waits for the player to continue. Child
 * components are looked up on first access and then cached. Awake binds the continue button so
 * that a click stores the current frame number, and SayRoutine compares that number with the
 * current frame to detect a click. Init must be called before SayRoutine with append, because the
 * scroll target reads the Y position that Init records.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Febucci.UI;

namespace GameCore
{
	public class UIDialogBox : AgsBehaviour
	{
		public Image bg => this.FindChild(ref _bg); Image _bg;
		public RectTransform textView => this.FindChild(ref _textView); RectTransform _textView;
		public TMP_Text textComp => textView?.FindChild(ref _textComp); TMP_Text _textComp;
		public TMP_Text continueText => textComp?.FindChild(ref _continueText); TMP_Text _continueText;
		public TextAnimator_TMP textAnimator => textComp.GetComponent(ref _textAnimator); TextAnimator_TMP _textAnimator;
		public TypewriterByCharacter typewriter => textComp.GetComponent(ref _typewriter); TypewriterByCharacter _typewriter;
		public Button continueButton => this.FindChild(ref _continueButton); Button _continueButton;
		public Image portraitImage => this.FindChild(ref _portraitImage); Image _portraitImage;

		public Func<bool> checkTypingSoundEnabled { get; set; }

		void Awake()
		{
			var cb = continueButton.Bind(null, Util.inputManager.uiSubmitAction, () =>
			{
				continueButtonClickFrameCount = Time.frameCount;
			});
			cb.SetUpdater("UpdateOtherShortcuts", () =>
			{
				// The cancel action also works as a continue click, but only while the button is
				// interactable.
				if (Util.inputManager.uiCancelAction.triggered && cb.interactable)
					cb.Click();
				
			});
			continueText.text = null;
			
			// typing 声音
			typewriter.InitTypingSound(() => checkTypingSoundEnabled?.Invoke() ?? true);
		}

		/// <summary>
		/// Starts at -1 because Time.frameCount starts at 0, so no frame matches until a real
		/// click.
		/// </summary>
		int continueButtonClickFrameCount = -1;

		public void Init()
		{
			textComp.SetText("");
			textAnimator.textFull = "";
		
			// Only the first call records the position, so later calls restore the original Y and
			// not a scrolled one.
			initialTextCompY ??= textComp.rectTransform.anchoredPosition.y;
			textComp.rectTransform.anchoredPosition = textComp.rectTransform.anchoredPosition.SetY(initialTextCompY.Value);
			
			portraitImage.SetActive(false);
		}

		float? initialTextCompY;

		public bool autoplay { get; set; }
		bool shouldWaitForContinueButton => !autoplay;
		public IEnumerator SayRoutine(string str, bool append)
		{
			continueText.text = null;
		
			var label = str.ResolveRichTextTags();
			if (append)
				textAnimator.AppendText(label + "\n", true);
			else
				textAnimator.SetText(label + "\n", true);
			textAnimator.maxVisibleCharacters = textAnimator.CharactersCount;
			typewriter.StartShowingText();
		
			while (typewriter.isShowingText)
			{
				var rt = textComp.rectTransform;
				// The text eases upward toward its starting Y plus its own height, covering 8
				// times deltaTime of the gap each frame; at 60 fps that is about 13% per frame.
				if (append)
					rt.anchoredPosition = rt.anchoredPosition.SetY(Mathf.Lerp(rt.anchoredPosition.y, initialTextCompY.Value + rt.sizeDelta.y, Time.unscaledDeltaTime * 8f));
				if (IsClickedContinueButton())
				{
					typewriter.SkipTypewriter();
					// Waiting one frame stops the same click from also counting as continue below,
					// because the frame number then no longer matches.
					yield return null;
					break;
				}
				yield return null;
			}
			if (shouldWaitForContinueButton)
				continueText.text = "({0}继续)".Localize().TryFormat(Util.inputManager.GetBindingIconRichText(Util.inputManager.uiSubmitAction)).AddRichTagAlpha(0.5f);
			EventSystem.current.SetSelectedGameObject(continueButton?.gameObject);
			// With autoplay on, this loop is skipped and the routine ends one frame later.
			while (!IsClickedContinueButton() && shouldWaitForContinueButton)
			{
				yield return null;
			}
			yield return null;
		}
		
		bool IsClickedContinueButton() => Time.frameCount == continueButtonClickFrameCount; 
	}
}
