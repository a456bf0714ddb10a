/*
 * Keeps the camera trailing a target inside a shrunken stage box, tints the background and height
 * fog, fades an auxiliary bloom volume, and briefly jitters the viewport. Awake registers the
 * per-frame follow updater, and components are looked up lazily through cached fields.
 */
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

namespace GameCore
{
	/// <summary>
	/// 玩家角色身边的相机
	/// </summary>
	public class PlayerCamera : AgsBehaviour
	{
		private Camera _cam;
		public Camera cam => this.GetComponent(ref _cam);


		public Transform followTarget { set; get; }


		Rect defaultRect = new Rect(0, 0, 1, 1);
		private void Awake()
		{
			// 更新包围盒
			AgsUtil.SetUpdater(this, "Update", () =>
			{
				if (followTarget == null) return;
				if (this == null) return;
				Vector3 nextPos = followTarget.position;
				var stageBounds = Util.stage.bounds;
				// 使玩家不能触及屏幕边缘, 缩小屏幕
				var stageBoundsSize = stageBounds.GetExtents();
				// Shrinks each horizontal half-extent by 5, floored at 0, so a half-extent of 20
				// becomes 15 and one of 3 becomes 0; y is unchanged.
				stageBoundsSize.x = Mathf.Max(stageBoundsSize.x - 5, 0);
				stageBoundsSize.z = Mathf.Max(stageBoundsSize.z - 5, 0);
				stageBounds = stageBounds.SetExtents(stageBoundsSize);
				nextPos = nextPos.ClampInBounds(stageBounds);

				// Aims 50 units back along the camera's own axis and eases toward that point; at
				// 60 fps the factor is 0.2 per frame.
				transform.position = Vector3.Lerp(transform.position, nextPos + transform.TransformVector(Vector3.back * 50), Time.deltaTime * 12);
			});

			// 初始化背景颜色
			cam.backgroundColor = ThemeColors.lightShadow;
			// 设置遮罩层滤镜颜色
			var postProcessVolume = cam.GetComponent<PostProcessVolume>();
			var postProcessProfile = postProcessVolume?.profile;
			var volume = postProcessProfile?.GetSetting<HostGame.HeightFog.HeightFog>();
			var colorParam = volume?.FogColor;
			colorParam?.With(x => x.value = ThemeColors.lightShadow);
		}


		private PostProcessLayer _postProcessLayer;
		public PostProcessLayer postProcessLayer => this.GetComponent(ref _postProcessLayer);



		/// <summary>
		/// 当前环境的辅助光
		/// </summary>
		private PostProcessVolume _holyLightBloomVolume;
		public PostProcessVolume holyLightBloomVolume => this.FindChild(ref _holyLightBloomVolume, "holyLightBloomVolume");

		/// <summary>
		/// 设置辅助光开关, 带过渡 
		/// </summary>
		public void SetHolyLightBloomVolumeEnabledWithTransition(bool enabled, float duration = 1)
		{
			if (holyLightBloomVolume == null) return;
			// 设置为显示
			if (enabled) holyLightBloomVolume.SetActive(enabled);
			// 设置过渡动画
			var topGlow = holyLightBloomVolume.FindChild<SpriteRenderer>("topGlow");
			// Enabling activates the object before the fade so it shows; disabling keeps it active
			// until the end callback, after weight reaches 0.
			this.StartAnimateFloat(0, 1, duration, v =>
			{
				var alpha = enabled ? v : (1 - v);
				holyLightBloomVolume.weight = alpha;
				topGlow.SetAlpha(alpha);
			}, () =>
			{
				holyLightBloomVolume.SetActive(enabled);
			});
		}

		/// <summary>
		/// 全屏抖动效果
		/// </summary>
		public void Shake()
		{
			// 先随机偏离 后恢复
			var defaultRect = this.defaultRect;
			// Moves the viewport centre up to 0.01 normalized units, then restores the full rect
			// after 5 frames.
			cam.rect = defaultRect.SetCenter(defaultRect.center + Random.insideUnitCircle * 0.01f);
			Singleton<DelayCallManager>.Instance.SetDelayFramesCall(5, () => cam.rect = defaultRect);
		}

	}
}
