using System;

namespace GameContent
{
	/// <summary>
	/// Marks a method of FieldScripts as the init of a field script.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method)]
	public class FieldScriptAttribute : Attribute
	{
	}
}
