/*
 * Gives each particle renderer its own main texture through a MaterialPropertyBlock, leaving the
 * shared material untouched; runs in the editor too, refreshing on enable and on inspector
 * changes.
 */
using UnityEngine;

namespace GameCore
{
	/// <summary>
	/// どうやらパーティクルシステムのマテリアルはグローバルとやらのようだ。
	/// 共有すると別のパーティクルシステムのマテリアルも上書きしてしまう.
	/// Visual Effect Graph では個別設定ができます。
	/// </summary>
	[ExecuteAlways]
	public class ParticleSystemMaterialHandler : MonoBehaviour
	{
		private ParticleSystem _ps = default;
		private ParticleSystemRenderer _ren = default;
		private MaterialPropertyBlock block = default;
		private ParticleSystem ps => this.GetComponent(ref _ps);
		private ParticleSystemRenderer ren => ps?.GetComponent(ref _ren);

		public Texture texture = default;

		void OnValidate()
		{
			Refresh();
		}

		void OnEnable()
		{
			Refresh();
		}

		[Button()]
		public void Refresh()
		{
			if (block == null)
			{
				block = new MaterialPropertyBlock();
			}

			// Reads the renderer's current block first so other overrides survive; with no texture
			// assigned the block is written back unchanged.
			ren.GetPropertyBlock(block);
			if (texture != null)
			{
				block.SetTexture("_MainTex", texture);
			}

			ren.SetPropertyBlock(block);
		}
	}
}
