using UnityEngine.Rendering.PostProcessing;

namespace HostGame.HeightFog
{
	/// <summary>
	/// 高度雾的后处理设置
	/// </summary>
	public sealed class HeightFog : PostProcessEffectSettings
	{
		public ColorParameter FogColor = new ColorParameter();
	}
}
