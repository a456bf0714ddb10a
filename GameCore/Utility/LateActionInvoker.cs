/*
 * Runs queued actions in LateUpdate once the frame count reaches each action's scheduled frame.
 * Actions are keyed by an id. Setting an id that is already queued replaces its action and frame,
 * and moves it to the end of the run order. Entries sit in a linked list that keeps the order,
 * plus a dictionary from key to node for lookup. Each due entry is removed before it is invoked,
 * and exceptions are logged so that later entries still run.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GameCore {
public class LateActionInvoker : Singleton<LateActionInvoker> {

	[ShowMembersInInspector]
	OrderedDict<object, ActionBox> actions = new OrderedDict<object, ActionBox>();

	public void Set(Action action, int delayFrameCount = 0) {
		// The delegate is its own key, so setting the same delegate again reschedules it instead
		// of adding a second entry.
		Set(action, action, delayFrameCount);
	}

	public void Set(object id, Action action, int delayFrameCount = 0) {
		if (action == null) {
			return;
		}
		var schemedFrameCount = Time.frameCount + delayFrameCount;
		if (actions.TryGetValue(id, out var node)) {
			var box = node.Value;
			box.action = action;
			box.schemedFrameCount = schemedFrameCount;
			// ActionBox is a struct, so the edited copy must be written back into the node.
			node.Value = box;
			actions.SwapToLast(node);
		} else {
			var box = new ActionBox() {
				id = id,
				action = action,
				schemedFrameCount = schemedFrameCount
			};
			actions.Add(id, box);
		}
	}

	public void Clear() {
		actions.Clear();
	}

	public Action currentAction { get; private set; }

	void LateUpdate() {
		if (actions.Count == 0) {
			return;
		}
		for(var node = actions.First; node != null;) {
			var box = node.Value;
			// Next is read first because removing the entry detaches this node from the list.
			var nextNode = node.Next;
			if (Time.frameCount >= box.schemedFrameCount) {
				// Removing before invoking lets an action reschedule itself under the same id.
				actions.Remove(box.id);
				try {
					currentAction = box.action;
					box.action?.Invoke();
				} catch(Exception ex) {
					Debug.LogException(ex);
				}
			}
			node = nextNode;
		}
	}

	public struct ActionBox {
		public object id;
		public Action action;
		public int schemedFrameCount;
	}

	class OrderedDict<TKey, TValue> {

		public int Count => dict.Count;

		public LinkedListNode<TValue> First => list.First;

		LinkedList<TValue> list = new LinkedList<TValue>();
		Dictionary<TKey, LinkedListNode<TValue>> dict = new Dictionary<TKey, LinkedListNode<TValue>>();

		public void Add(TKey key, TValue value) {
			var node = list.AddLast(value);
			dict.Add(key, node);
		}

		public bool TryGetValue(TKey key, out LinkedListNode<TValue> value) {
			if (dict.TryGetValue(key, out var v)) {
				value = v;
				return true;
			} else {
				value = null;
				return false;
			}
		}

		public bool Remove(TKey key) {
			if (dict.TryGetValue(key, out var node)) {
				list.Remove(node);
				dict.Remove(key);
				return true;
			}
			return false;
		}

		public void Clear() {
			list.Clear();
			dict.Clear();
		}

		/// <summary>
		/// Relinks the same node, so the dictionary's reference to it stays valid.
		/// </summary>
		public void SwapToLast(LinkedListNode<TValue> node) {
			list.Remove(node);
			list.AddLast(node);
		}
	}
}
}//end namespace
