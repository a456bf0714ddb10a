namespace GameCore
{
	[System.Serializable]
	public class PersistentGameData
	{
		[ShowMembersInInspector]
		public PersistentPlayerData player = new();
	}
}
