using UnityEngine;

namespace GameCore
{
	/// <summary>
	/// 关卡中的一个坐标
	/// </summary>
	public readonly struct StageCoordinate
	{
		public readonly Vector3 position;

		public StageCoordinate(Vector3 position)
		{
			this.position = position;
		}

		/// <summary>
		/// 限制在关卡范围内的坐标
		/// </summary>
		public Vector3 validPosition => Util.stage != null ? Util.stage.ClampPosition(position) : position;
	}
}
