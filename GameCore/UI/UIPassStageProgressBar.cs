using TMPro;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;

namespace GameCore
{
	/// <summary>
	/// UI Progress bar for passing stage. <br/>
	/// 【过关进度条UI。】
	/// </summary>
	public class UIPassStageProgressBar : AgsBehaviour
	{

		Slider _slider;
		/// <summary>
		/// Reference of slider. <br/>
		/// 【滑块组件引用。】
		/// </summary>
		public Slider slider => gameObject.FindChild(ref _slider, nameof(slider));

		UIImageEx _fillImage;
		/// <summary>
		/// fill image. <br/>
		/// 【填充区域图片。】
		/// </summary>
		public UIImageEx fillImage => gameObject.GetOrAddComponent(ref _fillImage, slider.fillRect);

		TMP_Text _fillTextComp;
		/// <summary>
		/// Fill text. <br/>
		/// 【填充区域文本。】
		/// </summary>
		public TMP_Text fillTextComp => gameObject.FindChild(ref _fillTextComp, nameof(fillTextComp), fillImage);

		TMP_Text _titleTextComp;
		/// <summary>
		/// Title text.<br/>
		/// 【标题文本。】
		/// </summary>
		public TMP_Text titleTextComp => gameObject.FindChild(ref _titleTextComp, nameof(titleTextComp));

		UIImageEx _bg;
		/// <summary>
		/// The background.<br/>
		/// 【背景。】
		/// </summary>
		public UIImageEx bg => gameObject.FindChildOrAddComponent(ref _bg, nameof(bg), slider);

		/// <summary>
		/// 进度
		/// </summary>
		public float progress { get; set; }

		/// <summary>
		/// 填充颜色
		/// </summary>
		public Color fillColor { get; set; }

		PlayableDirector _director;
		/// <summary>
		/// Playable director. <br/>
		/// 【Director 组件。】
		/// </summary>
		public PlayableDirector director => gameObject.GetComponent(ref _director);
		
		void Update()
		{
			slider.value = Mathf.Lerp(slider.value, progress, Time.unscaledDeltaTime * 10);
			fillImage.color = Color.Lerp(fillImage.color,fillColor,Time.unscaledDeltaTime * 10);
		}

		[Button]
		void Play()
		{
			director?.Play();
		}
	}
}
