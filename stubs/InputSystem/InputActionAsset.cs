// Stand-in for UnityEngine.InputSystem.InputActionAsset (Unity's Input System package): the action maps of an
// .inputactions file, read with Newtonsoft.Json; binding overrides saved to and loaded from JSON.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace UnityEngine.InputSystem
{
	public class InputActionAsset : ScriptableObject, IEnumerable<InputAction>
	{
		readonly List<InputAction> actions = new();

		// Reads the JSON of an .inputactions file: { "maps": [ { "name", "actions": [ { "name" } ], "bindings": [ { "action", "path", ... } ] } ] }
		public static InputActionAsset FromJson(string json)
		{
			var asset = ScriptableObject.CreateInstance<InputActionAsset>();
			var root = JObject.Parse(json);
			asset.name = (string)root["name"];
			foreach (var map in root["maps"] ?? new JArray())
			{
				var mapName = (string)map["name"];
				foreach (var a in map["actions"] ?? new JArray())
					asset.actions.Add(new InputAction((string)a["name"], mapName));
				foreach (var b in map["bindings"] ?? new JArray())
				{
					var binding = new InputBinding
					{
						id = (string)b["id"],
						name = (string)b["name"],
						path = (string)b["path"],
						isComposite = (bool?)b["isComposite"] ?? false,
						isPartOfComposite = (bool?)b["isPartOfComposite"] ?? false,
					};
					asset.actions.FirstOrDefault(x => x.mapName == mapName && x.name == (string)b["action"])?.bindingList.Add(binding);
				}
			}
			return asset;
		}

		// "Map/Action" or a plain action name.
		public InputAction FindAction(string actionNameOrId)
		{
			var slash = actionNameOrId.IndexOf('/');
			if (slash < 0)
				return actions.FirstOrDefault(x => string.Equals(x.name, actionNameOrId, StringComparison.OrdinalIgnoreCase));
			var map = actionNameOrId.Substring(0, slash);
			var action = actionNameOrId.Substring(slash + 1);
			return actions.FirstOrDefault(x => string.Equals(x.mapName, map, StringComparison.OrdinalIgnoreCase)
				&& string.Equals(x.name, action, StringComparison.OrdinalIgnoreCase));
		}

		public void Enable() => actions.ForEach(x => x.Enable());
		public void Disable() => actions.ForEach(x => x.Disable());

		public IEnumerator<InputAction> GetEnumerator() => actions.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

		public string SaveBindingOverridesAsJson()
		{
			var list = new JArray();
			foreach (var action in actions)
				foreach (var b in action.bindingList)
					if (b.overridePath != null)
						list.Add(new JObject { ["action"] = $"{action.mapName}/{action.name}", ["id"] = b.id, ["path"] = b.overridePath });
			return new JObject { ["bindings"] = list }.ToString(Newtonsoft.Json.Formatting.None);
		}

		public void LoadBindingOverridesFromJson(string json)
		{
			if (string.IsNullOrEmpty(json))
				return;
			foreach (var o in JObject.Parse(json)["bindings"] ?? new JArray())
			{
				var action = FindAction((string)o["action"]);
				var index = action?.bindingList.FindIndex(x => x.id == (string)o["id"]) ?? -1;
				if (index >= 0)
					action.ApplyBindingOverride(index, (string)o["path"]);
			}
		}
	}
}
