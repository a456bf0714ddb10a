namespace GameCore
{
	partial class Tester
	{
		/// <summary>
		/// Adds no commands, so calling it leaves the command list unchanged.
		/// </summary>
		void AddCommands_Internal()
		{
		}
	}
}
