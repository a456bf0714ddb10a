namespace GameCore {
/// <summary>
/// 最小值到最大值的范围
/// </summary>
[System.Serializable]
public struct MinMaxRange {
	public float min;
	public float max;
}
}//end namespace
