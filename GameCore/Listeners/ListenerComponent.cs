/*
 * Keeps a list of callbacks, each tagged with an optional id, that subclasses fire from a Unity
 * message through InvokeListeners; the three classes differ only in the argument types the
 * callbacks take. AddListener always appends. SetListener replaces the action of the first entry
 * with the same id, or adds one, and a null action removes that id instead. Ids are compared with
 * object ==, which is reference equality, so a new boxed value or a separately built string won't
 * match an earlier id. All null-id entries count as the same id.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Internal;

namespace GameCore
{
	/// <summary>
	/// Runs in edit mode as well as play mode.
	/// </summary>
	[ExecuteAlways]
	public class ListenerComponent : TelvirixBehaviour
	{
		public class ListenerInfo
		{
			public object id;
			public Action action;
			public Action onRemove;

			public override string ToString()
			{
				// Shows the id and how many delegates are combined in action.
				return $"{id}: {action?.GetInvocationList()?.Length}";
			}
		}

		public List<ListenerInfo> listeners = new List<ListenerInfo>();


		void Awake()
		{
			// DontSave keeps this component from being written into a saved scene or build.
			hideFlags = HideFlags.DontSave;
		}

		public bool HasListener(object id)
		{
			return GetListener(id) != null;
		}

		public void AddListener(Action action)
		{
			AddListener(null, action);
		}

		public void AddListener(object id, Action action)
		{
			listeners.Add(new ListenerInfo
			{
				id = id,
				action = action,
			});
		}

		private int GetListenerIndex(object id)
		{
			return listeners.FindIndex(x => { return x.id == id; });
		}

		public ListenerInfo GetListener(object id)
		{
			return listeners.Find(x => { return x.id == id; });
		}

		public ListenerInfo SetListener(Action action)
		{
			return SetListener(null, action);
		}

		public ListenerInfo SetListener(object id, Action action)
		{
			if (action == null)
			{
				RemoveListener(id);
				return null;
			}
			var result = GetListener(id);
			if (result == null)
			{
				result = new ListenerInfo {id =  id};
				listeners.Add(result);
			}
			result.action = action;
			return result;
		}

		public void RemoveListener(object id)
		{
			// Only the first entry with this id is removed, and its onRemove runs before it leaves
			// the list.
			var si = GetListenerIndex(id);
			if (si < 0) return;
			listeners[si]?.onRemove?.Invoke();
			listeners.RemoveAt(si);
			// Once its last listener is removed, the component destroys itself.
			if (listeners.Count == 0)
			{
				Destroy(this);
			}
		}

		public void InvokeListeners()
		{
			// Count is re-read on each pass, so listeners added by a callback are also called in
			// the same pass.
			for (var i = 0; i < listeners.Count; i++)
			{
				listeners[i].action?.Invoke();
			}
		}
	}
	
	[ExecuteAlways]
	public class ListenerComponent<T> : TelvirixBehaviour
	{
		public class ListenerInfo
		{
			public object id;
			public Action<T> action;

			public override string ToString()
			{
				return $"{id}: {action?.GetInvocationList()?.Length}";
			}
		}

		public List<ListenerInfo> listeners = new List<ListenerInfo>();


		void Awake()
		{
			hideFlags = HideFlags.DontSave;
		}

		public bool HasListener(object id)
		{
			return GetListener(id) != null;
		}

		public void AddListener(Action<T> action)
		{
			AddListener(null, action);
		}

		public void AddListener(object id, Action<T> action)
		{
			listeners.Add(new ListenerInfo
			{
				id = id,
				action = action,
			});
		}

		public ListenerInfo GetListener(object id)
		{
			return listeners.Find(x => { return x.id == id; });
		}

		public ListenerInfo SetListener(Action<T> action)
		{
			return SetListener(null, action);
		}

		public ListenerInfo SetListener(object id, Action<T> action)
		{
			if (action == null)
			{
				RemoveListener(id);
				return null;
			}
			var result = GetListener(id);
			if (result == null)
			{
				result = new ListenerInfo {id =  id};
				listeners.Add(result);
			}
			result.action = action;
			return result;
		}

		public void RemoveListener(object id)
		{
			// Unlike the non-generic version, this removes every entry with the id, runs no
			// onRemove and never destroys the component.
			listeners.RemoveAll(x => x.id == id);
		}

		public void InvokeListeners(T arg)
		{
			for (var i = 0; i < listeners.Count; i++)
			{
				listeners[i].action?.Invoke(arg);
			}
		}
	}
	
	[ExecuteAlways]
	public class ListenerComponent<T1, T2> : TelvirixBehaviour
	{
		public class ListenerInfo
		{
			public object id;
			public Action<T1, T2> action;

			public override string ToString()
			{
				return $"{id}: {action?.GetInvocationList()?.Length}";
			}
		}

		public List<ListenerInfo> listeners = new List<ListenerInfo>();


		void Awake()
		{
			hideFlags = HideFlags.DontSave;
		}

		public bool HasListener(object id)
		{
			return GetListener(id) != null;
		}

		public void AddListener(Action<T1, T2> action)
		{
			AddListener(null, action);
		}

		public void AddListener(object id, Action<T1, T2> action)
		{
			listeners.Add(new ListenerInfo
			{
				id = id,
				action = action,
			});
		}

		public ListenerInfo GetListener(object id)
		{
			return listeners.Find(x => { return x.id == id; });
		}

		public ListenerInfo SetListener(Action<T1, T2> action)
		{
			return SetListener(null, action);
		}

		public ListenerInfo SetListener(object id, Action<T1, T2> action)
		{
			if (action == null)
			{
				RemoveListener(id);
				return null;
			}
			var result = GetListener(id);
			if (result == null)
			{
				result = new ListenerInfo {id =  id};
				listeners.Add(result);
			}
			result.action = action;
			return result;
		}

		public void RemoveListener(object id)
		{
			listeners.RemoveAll(x => x.id == id);
		}

		public void InvokeListeners(T1 arg1, T2 arg2)
		{
			for (var i = 0; i < listeners.Count; i++)
			{
				listeners[i].action?.Invoke(arg1, arg2);
			}
		}
	}
}
