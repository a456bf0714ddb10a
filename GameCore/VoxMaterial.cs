namespace GameCore
{
	/// <summary>
	/// .vox文件中调色板颜色的材质：类型（_type）和它的强度（玻璃的透明度、发光的亮度）
	/// </summary>
	public struct VoxMaterial
	{
		public enum Type
		{
			_diffuse,
			_glass,
			_emit,
		}

		public Type materialType;
		public float materialWeight;
	}
}
