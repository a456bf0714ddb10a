/*
 * Parses a brace-and-colon dialogue notation into a tree of nodes and writes such trees back to
 * text. Each node is a command ('name:' plus arguments), a group (named with 'name!:', or an
 * unnamed list) or pure text, and holds its parent, its children and a lazily cached root. Parse
 * and ParseMultiple strip '//' comments and split the text at top-level ';'. ParseSingle and
 * Reinit then use SplitSingle to cut one statement into a name and child slices, and each slice is
 * parsed recursively. GetCode walks the tree back into text, and the value members read a node's
 * code as a string, number, boolean or Vector3.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;

namespace GameCore
{
    // OO-based dialogue language.
    // dlg pipeline, stage1: dlg string to hierarchy
    // (stage 2: evaluation and code build based on hierarchy)
    public class Command<T> : CommandBase
        where T : Command<T>, new()
    {
        // m_name is the name of the command, e.g the name of (this.id:arg0:arg1) -> 'this.id'
        private string m_name = null!;

        /// <summary>
        /// Null and empty differ here: a non-command node with a list, even an empty one, counts as
        /// a group, while one with a null list counts as pure text. Every child's parent link is
        /// expected to point back to this node, and the mutators below set it.
        /// </summary>
        private List<T>? m_children = null;

        private T m_parent = null!;
        /// <summary>
        /// Caches the topmost ancestor. It is filled on the first read of root and reset whenever
        /// this node's parent is assigned.
        /// </summary>
        private T m_root = null!;

        /// <summary>
        /// Set for nodes written as 'name:args'. It takes precedence in the isGroup and isPureText
        /// checks, so a command is never classed as a group or as text.
        /// </summary>
        public bool isCommand;

        public object? meta = null;

        // in most cases you should always access the name via 'name' instead of 'm_name'
        // 'name' will not trim the quotes on left and right of the name
        public string name
        {
            set{
                // The previous value is stored in lastName before the hook runs, so an override of
                // OnNameChanged can compare the old and new names.
                lastName = m_name;
                m_name = value;
                OnNameChanged();
            }
            get => m_name;
        }
        protected string lastName { get; private set; } = null!;
        // works on "name" or 'name'
        public string nameNoQuotes => TrimQuotes(name);
        /// <summary>
        /// Removes a leading quote and a trailing quote independently, so the two need not match.
        /// For "'abc'", the closing quote drops to from 5 to 4 and the opening quote sets from to 1
        /// and to to 3, which yields abc. A closing quote preceded by a backslash is kept.
        /// </summary>
        private string TrimQuotes(string str)
        {
            if (str == null)
                return null!;

            var s = str;

            var last2Char = s.Length > 2 ? s[^2] : '\0';
            var lastChar = s.Length > 1 ? s[^1] : '\0';
            var firstChar = s.Length > 1 ? s[0] : '\0';
                        
            var from = 0;
            var to = str.Length;
            var trimmed = false;
            // The second-to-last char is only read when the length is above 2, so for "''" both
            // quotes are removed: to drops to 1 and then to 0, and Substring(1, 0) gives an empty
            // string. A one-character string is returned unchanged, because its first and last
            // chars are read as '\0'.
            if (last2Char != '\\')
            {
                if (lastChar == '\'' || lastChar == '"')
                {
                    to--;
                    trimmed = true;
                }
            }

            if (firstChar == '\'' || firstChar == '"')
            {
                from = 1;
                to--;
                trimmed = true;
            }

            // Substring takes a length as its second argument. to has been reduced once per
            // removed quote, so it equals the number of characters kept.
            if (trimmed)
                s = s.Substring(from, to);

            return s;
        }
        protected virtual void OnNameChanged() { }
        public virtual string nameToLower => name?.ToLower()!;

        #region children
        // null if self has no children list
        public virtual IReadOnlyCollection<T>? children => m_children;

        /// <summary>
        /// Existing children are detached first. The new list is copied, so later edits to the
        /// caller's list do not reach this node, and each entry is then reparented here, which also
        /// removes it from its previous parent's list. A null list leaves no list at all, which
        /// makes a non-command node pure text.
        /// </summary>
        public void SetChildren(IList<T>? list)
        {
            ClearChildren();
            if (list != null)
                m_children = list.ToList();
            else 
                m_children = null;
            RefreshChildrenParent();
        }

        public void RemoveChildAt(int index)
        {
            // Out-of-range indexes and a missing list are ignored. Setting the child's parent to
            // null already removes it from this list through the parent setter.
            var cmd = GetChild(index);
            if (cmd == null)
                return;
            cmd.parent = null!;
            m_children!.Remove(cmd);
            RefreshChildrenParent();
        }

        public void RemoveChild(T child)
        {
            if (child == null)
                return;
            child.parent = null!;
            m_children!.Remove(child);
            RefreshChildrenParent();
        }
        /// <summary>
        /// Replaces a slot in place. An index outside the current list is ignored, so this method
        /// cannot append. A child that belongs to another node is first taken out of that node's
        /// list and then linked here.
        /// </summary>
        public void SetChild(int index, T child)
        {
            if (!CheckChildIndex(index))
                return;
            if (child != null && child.parent != this)
            {
                ((Command<T>)child.parent)?.RemoveChild(child);
                child.parent = this as T;
            }
            m_children![index] = child;
        }

        /// <summary>
        /// The detach runs before childCount is read. When a node that is already a child here is
        /// re-added, the count has already dropped by one, so it is inserted at the new end and not
        /// one slot past it.
        /// </summary>
        public virtual void AddChild(T cmd)
        {
            ((Command<T>)cmd.parent)?.RemoveChild(cmd);
            InsertChild(childCount, cmd);
        }
        public virtual void InsertChild(int index, T cmd)
        {
            // The list is created lazily, so inserting into a non-command node that has no list
            // turns it from pure text into a group.
            if (m_children == null)
                m_children = new List<T>();
            ((Command<T>)cmd.parent)?.RemoveChild(cmd);
            cmd.parent = (T)this;
            m_children.Insert(index, cmd);
        }

        /// <summary>
        /// Items are inserted at index, index+1 and so on, which keeps their order. Each item is
        /// detached from any former parent as it is inserted.
        /// </summary>
        public virtual void InsertChildren(int index, IList<T> cmds)
        {
            for (var i = 0; i < cmds.Count; i++)
            {
                var cmd = cmds[i];
                InsertChild(index + i, cmd);
            }
        }

        /// <summary>
        /// Iterates over a copy because RemoveChild edits the list. The list itself stays allocated
        /// but empty, so a non-command node still counts as a group afterwards.
        /// </summary>
        public void ClearChildren()
        {
            // clear children list
            m_children?.ToList()?.Foreach(x=>{
                RemoveChild(x);
            });
        }
        /// <summary>
        /// Re-links every child to this node. Assigning the parent also drops the child from any
        /// other node's list and clears the child's cached root.
        /// </summary>
        private void RefreshChildrenParent()
        {
            m_children?.Foreach(x=>{
                x.parent = (T)this;
            });
        }
        /// <summary>
        /// Enumerates the live list lazily, so adding or removing children while iterating makes
        /// the List enumerator throw.
        /// </summary>
        public IEnumerable<T>? GetChildren()
        {
            if (m_children == null)
                yield break;
            foreach (var child in m_children)
                yield return child;
        }

        /// <summary>
        /// Compares the raw name, so quotes and letter case must match. It returns the first match,
        /// or null when there is no match or no list.
        /// </summary>
        public T? FindChild(string childName)
        {
            return m_children?.Find(x=>((Command<T>)x)?.name == childName);
        }

        public T? GetChild(int index)
        {
            if (!CheckChildIndex(index))
                return null;
            return m_children![index];
        }
        /// <summary>
        /// Only the bounds are checked; a null entry at a valid index still passes.
        /// </summary>
        private bool CheckChildIndex(int index)
        {
            if (m_children == null)
                return false;
            if (index >= 0 && index < m_children!.Count)
                // if check is ok, then dont care about the actual content of that child
                return true;
            return false;
        }
        public virtual T? child0 => GetChild(0);
        public virtual T? child1 => GetChild(1);
        public virtual T? child2 => GetChild(2);
        public virtual T? child3 => GetChild(3);
        public virtual T? child4 => GetChild(4);
        /// <summary>
        /// With no children this asks for index -1 and so returns null.
        /// </summary>
        public virtual T? lastChild => GetChild(childCount - 1);
        #endregion

        #region parent
        public virtual T? parent
        {
            get=>m_parent;
            private set{
                // When a node moves to a new parent, it is removed here from the old parent's
                // list, so it is not left listed under two parents.
                if (m_parent != null && m_parent != value && m_parent.m_children != null)
                    m_parent.m_children.Remove(this as T);
                
                m_parent = value;

                // Only this node's cached root is reset; it is rebuilt on the next read of root.
                m_root = null!;
            }
        }
        
        /// <summary>
        /// The last element of the self-and-ancestors chain is the topmost node, so a node with no
        /// parent is its own root.
        /// </summary>
        public virtual T root => m_root ?? (m_root = GetSelfAndParents().LastOrDefault());

        /// <summary>
        /// Yields this node, then its parent, its grandparent and so on up to the root, by
        /// recursing through GetParents.
        /// </summary>
        public virtual IEnumerable<T> GetSelfAndParents()
        {
            yield return this as T;
            foreach (var x in GetParents())
                yield return x;
        }
        public virtual IEnumerable<T> GetParents()
        {
            if (parent == null)
                yield break;
            foreach (var x in parent.GetSelfAndParents())
                yield return x;
        }
        #endregion


        /// <summary>
        /// Removes all children and turns this node into pure text
        /// </summary>
        public void ClearChildrenAndConvertToPureText()
        {
            ClearChildren();
            isCommand = false; // make this text instead of command
        }

        public virtual bool isPureText => !isCommand && !isGroup;
        /// <summary>
        /// A non-command node with a list counts as a group even when the list is empty.
        /// </summary>
        public virtual bool isGroup => !isCommand && m_children != null;
        public virtual bool hasChild => childCount > 0;
        public virtual int childCount => children?.Count ?? 0;
        public virtual bool hasQuotes 
        {
            get {
                var first = name.GetFirstChar();
                var last = name.GetLastChar();
                return (first == '\"' && last == '\"') // hello -> "hello"
                    || (first == '\'' && last == '\''); // hello -> 'hello'
            }
        }

        public virtual string? code => GetCode();
        /// <summary>
        /// Pure text returns its name with the outer quotes removed. Nested text is written by
        /// AppendCode with its raw name, so a quoted child keeps its quotes in the output.
        /// </summary>
        public string GetCode()
        {
            if (isPureText)
                // pure text doesnt have children
                // so its code is its name without quotes
                return nameNoQuotes;

            return AppendCode(new StringBuilder()).ToString();
        }
        /// <summary>
        /// Writes the name and its ':' or '!:' marker, then each child. Pure text followed by
        /// another child gets a comma, while a bracketed child gets none. Command say with text
        /// children hi and there writes say:hi,there, and with children x:1 and hi it writes
        /// say:{x:1}hi, which SplitSingle reads back into the same two children.
        /// </summary>
        private StringBuilder AppendCode(StringBuilder sb)
        {
            var count = childCount; // store previous count
            if (!name.IsNullOrEmpty())
                sb.Append(name);

            if (isCommand)
                sb.Append(":");
            if (isGroup && !string.IsNullOrEmpty(name))  {// named group, written as 'name!:'
                sb.Append("!:");
            }

            // For an unnamed group whose children are all commands, each child is written bare and
            // followed by ';', with no braces or commas. Two commands a:x and b:y therefore give
            // a:x;b:y;, which ParseMultiple splits back into two statements.
            var isHomogeneous = m_children?.All(x => x.isCommand) ?? false;


            for (var i = 0; i < count; i++)
            {
                var child = m_children![i];
                var shouldUseBracket = false;

                // force bracket if child is a command or a non-empty group
                // because without brackets the command would grab the following children
                if (child.isCommand)
                    shouldUseBracket = true;
                if (child.isGroup && child.childCount > 0)
                    shouldUseBracket = true;

                // no comma after the last child
                var addCommaAfterSplice = false;
                if (i < count - 1)
                {
                    if (!shouldUseBracket)
                        addCommaAfterSplice = true;

                    // 'pure text' would grab the next child as part of itself
                    // so it is always separated by a comma
                    if (child.isPureText)
                        addCommaAfterSplice = true;
                }

                // an unnamed group containing only commands is written as commands separated by ';'
                var forceWrapInBracket = false;
                if (isHomogeneous && isGroup && string.IsNullOrEmpty(name)) {
                    forceWrapInBracket = true;
                }

                if (forceWrapInBracket) {
                    shouldUseBracket = false;
                    addCommaAfterSplice = false;
                }

                if (shouldUseBracket)
                    sb.Append("{");
                child.AppendCode(sb);
                if (shouldUseBracket)
                    sb.Append("}");
                if (forceWrapInBracket)
                    sb.Append(";");
                if (addCommaAfterSplice)
                    sb.Append(",");
            }

            return sb;
        }

        #region clone
        /// <summary>
        /// Returns a detached copy: its parent is null and its cached root is reset, while the
        /// whole subtree below it is duplicated and linked to the copies. Fields copied by
        /// MemberwiseClone are shallow, so meta refers to the same object as in the source.
        /// </summary>
        public virtual T Clone()
        {
            // cloning a command would not include the parent
            // but for the cloned children, its parent will point to the cloned self
            var ret = ShallowCloneSelfDeepCloneChildren();
            ret.parent = null!;
            return ret;
        }

        /// <summary>
        /// can be used to clear overriden caches without cloning expensive fields
        /// </summary>
        public virtual void ClearCaches() { }
        /// <summary>
        /// MemberwiseClone also copies the reference to the source's child list. The list is nulled
        /// before the cloned children are added, because otherwise AddChild would insert into the
        /// source's list. Each cloned child still carries the source's parent link until AddChild
        /// relinks it to the copy.
        /// </summary>
        private T ShallowCloneSelfDeepCloneChildren()
        {
            var t = (T)this.MemberwiseClone();
            t.ClearCaches();

            if (m_children != null)
            {
                t.m_children = null;
                foreach (var x in m_children)
                {
                    var clonedx = x.ShallowCloneSelfDeepCloneChildren();
                    t.AddChild(clonedx);
                }
            }

            return t;
        }
        #endregion

        /// <summary>
        /// Walks the tree in pre-order: this node first, then each child's subtree in list order.
        /// </summary>
        public IEnumerable<T> GetChildrenDeep()
        {
            yield return this as T;
            if (m_children == null)
                yield break;
            foreach (var child in m_children)
            {
                foreach (var x in child.GetChildrenDeep())
                    yield return x;
            }
        }
        
        #region init
        /// <summary>
        /// Tolerates a null list. Each child is moved here from any former parent, in order.
        /// </summary>
        private void AddChildren(IList<T> cs)
        {
            if (cs == null)
                return;
            for (var i = 0; i < cs.Count; i++)
            {
                var c = cs[i];
                AddChild(c); 
            }
        }

        /// <summary>
        /// Text with several ';' statements arrives as a single group child. A null string adds
        /// nothing.
        /// </summary>
        public virtual void AddChild(string code)
        {
            if (code == null)
                return;

            var cmd = Command<T>.Parse(code);
            AddChild(cmd);
        }

        // method names are self-explanatory
        public static T CreateGroup(IList<T> children = null)
        {
            // With null or empty children no list is created, so the node reports isPureText
            // rather than isGroup until a child is inserted.
            var cmd = new T();
            cmd.AddChildren(children);
            return cmd;
        }
        /// <summary>
        /// The name is stored as given, quotes included. Any children are moved here and keep their
        /// order.
        /// </summary>
        public static T CreateCommand(string name, IList<T> children)
        {
            var cmd = new T();
            cmd.name = name;
            cmd.isCommand = true;
            cmd.AddChildren(children);
            return cmd;
        }

        /// <summary>
        /// Produces a node with no list and with isCommand false, which is the pure-text shape.
        /// </summary>
        public static T CreatePureText(string text)
        {
            var cmd = new T();
            cmd.name = text;
            return cmd;
        }
        // ! if code=null, returns null
        public static T ParseAlwaysGrouped(string code)
        {
            // in this format, self will always be wrapped in a command group
            var cmd = Command<T>.Parse(code);
            // A node that is already a group is returned as it is; anything else is wrapped in a
            // new group. The result is null when code is null.
            return cmd?.GroupSelfIfNotGrouped();
        }

        public static T ParseForceGrouped(string code)
        {
            // force wraps the first layer even if code contains one node, 
            // if first node is another group, that group is wrapped as well
            var cmd = Command<T>.Parse(code);
            // Wraps every result, so "a,b", which already parses as a group, becomes a group
            // holding that group.
            return cmd?.GroupSelf();
        }

        /// <summary>
        /// Wraps this node in a new group that takes this node's place in its parent.
        /// </summary>
        public T GroupSelf()
        {
            var ret = Command<T>.CreateGroup();
            // convert self's parent's child to the group
            var parent = this.parent;
            // The parent index is read before AddChild, because AddChild takes this node out of
            // its parent. The new group is then inserted at that same slot: if this node was child
            // 2 of P, P's child 2 becomes the group and this node is the group's only child.
            var index = parent?.m_children?.IndexOf(this as T) ?? -1;

            ret.AddChild(this as T);

            if (index != -1)
                parent.InsertChild(index, ret);

            return ret;
        }

        public T GroupSelfIfNotGrouped()
        {
            if (isGroup)
                return this as T;
            return GroupSelf();
        }

        /// <summary>
        /// Gives the same result as GroupSelfIfNotGrouped: a group returns itself, and any other
        /// node is wrapped, with the wrapper taking its place in the parent.
        /// </summary>
        public T GroupSelfAndInsertToParentIfNotGroupped()
        {
            if (isGroup)
                return this as T;
            var groupedSelf = Command<T>.CreateGroup();
            var parent = this.parent;
            var index = parent?.m_children?.IndexOf(this as T) ?? -1;

            groupedSelf.AddChild(this as T);
            if (index > -1)
                parent.InsertChild(index, groupedSelf);

            return groupedSelf;
        }
        
        /// <summary>
        /// when this is a group: returns its children
        /// when this is a command: returns a list of [this]
        /// so that you dont need to worry about whether its a command or group
        /// </summary>
        public IEnumerable<T>? GetChildrenOrSelfIfNotGrouped()
        {
            // Pure text also returns as a one-element array, since only groups are unwrapped.
            if (!isGroup)
                return new T[] { this as T };
            return m_children?.AsEnumerable();
        }

        /// <summary>
        /// Zero statements give an empty group, which reads as pure text because it has no list.
        /// One statement gives that node, and several give a group of them, so "a:x;b:y" yields a
        /// group with two commands.
        /// </summary>
        public static T Parse(string code)
        {
            if (code == null)
                return null;

            var cs = Command<T>.ParseMultiple(code);
            T ret = null;
            if (cs.Count == 0)
                ret = CreateGroup();
            else if (cs.Count == 1)
                ret = cs[0];
            else
                ret = CreateGroup(cs);
            return ret;
        }
        /// <summary>
        /// Parses one statement without splitting on ';'; Reinit does the actual work.
        /// </summary>
        public static T ParseSingle(string code)
        {
            var o = new T();
            o.Reinit(code);
            return o;
        }
        /// <summary>
        /// You will receive a list of 'no-;' commands that you can directly call '.code' on
        /// Note that code = Command.code(+Command.code+Command.code)
        /// But list(code) = [Command.code, Command.code, Command.code]
        /// </summary>
        public static List<T> ParseMultiple(string code)
        {
            // Comments are removed before splitting, so a ';' inside a comment does not start a
            // new statement. Null or blank pieces, such as the one after a trailing ';', are
            // dropped.
            return Command<T>
                .SplitByBracket(code == null ? code : Command<T>.RemoveComments(code))
                .ToList()
                // some code like (a,); or a;b;; are legit code and we care about them, but we dont create commmand with null/empty string
                .Where(x=> x is not null && String.IsNullOrWhiteSpace(x.Trim()) == false)
                .Select(x => Command<T>.ParseSingle(x!))
                .ToList();
        }
        /// <summary>
        /// Resets this node and rebuilds it from one statement; null leaves the node unchanged. If
        /// several name parts appear, the last one wins, and a 'name:' part also marks the node as
        /// a command.
        /// </summary>
        public virtual void Reinit(string code)
        {
            if (code == null)
                return;

            m_children = null;
            isCommand = false;
            name = null;
            foreach (var item in Command<T>.SplitSingle(code))
            {
                var text = item.text;
                if (text == null)
                    continue;
                switch (item.type)
                {
                    case SplitType.CommandName:
                        name = text;
                        isCommand = true;
                        break;
                    case SplitType.Group:
                        name = text;
                        break;
                    case SplitType.Text:
                        name = text;
                        break;
                    case SplitType.Child:
                        // Each child slice goes through Parse, so a child containing ';' becomes a
                        // group, and the nesting depth follows the braces.
                        var cmd = Command<T>.Parse(text);
                        this.AddChild(cmd);
                        break;
                }
            }
            // Only whitespace around the name is trimmed. Quotes remain, and nameNoQuotes strips
            // them when needed.
            name = name?.Trim();
        }
        #endregion

        /// <summary>
        /// Counts every brace, inside quotes or not, and only logs through Unity's Debug.LogError
        /// instead of throwing. For "a:{b" the count is 1, so the message asks for '}' x 1; for
        /// "a}" the count is -1 and it asks for '{' x 1.
        /// </summary>
        public static void CheckAndLogBracketCount(string code, string locationMsg)
         {
            var count = 0;
            for (var i = 0; i < code.Length; i++)
            {
                switch (code[i])
                {
                    case '{': count++; break;
                    case '}': count--; break;
                }
            }

            if (count != 0)
            {
                Debug.LogError($"Failed to parse code, brackets not match, required: '{(count < 0 ? '{' : '}')}' x {count.Abs()}. in '{locationMsg}' \n{code}");

            }
         }

        private static string SubStringByIndex(string str, int start, int end)
        {
            return str.TrySubStringByIndex(start, end);
        }

        enum SplitType
        {
            Text,
            Child,
            CommandName,
            Group,
        }

        struct SplitResult
        {
            public SplitType type;
            public string text;
        }

        // splits a single command into its name (command name, group name or text) and its children
        // not all children needs to be contained in brackets '{' '}'
        private static IEnumerable<SplitResult> SplitSingle(string code)
        {
            // lastIndex marks the start of the slice not yet emitted. arg0 becomes true once the
            // name part has been cut (a command name, a group marker or the first comma), after
            // which a later ':' no longer ends a name.
            var lastIndex = 0;
            var index = 0;

            var list = new List<SplitResult>();

            var bracketCount = 0;
            var arg0 = false;
            var insideQuotes = false;
            var insideDoubleQuotes = false;

            // Holds the character that ended the previous slice. Together with the current
            // character, it decides whether an empty slice is kept as "" or suppressed to null.
            var lastSplitChar = default(char);
            // Cuts the code from lastIndex to just before position i and moves lastIndex past i.
            // An empty slice between '{' and '}' or between two commas becomes "", so an empty
            // argument survives. Blank gaps after '}' or ',' before '{', after '}' before ',',
            // after ':' before '{', and after a final '}' become null, which Reinit skips.
            Func<int, SplitType, SplitResult> split = (int i, SplitType type) =>  {
                var curChar = i > 0 && i < code.Length ? code[i] : default;
                var item = new SplitResult{text = Command<T>.SubStringByIndex(code, lastIndex, i - 1), type = type};
                if (item.text == null && curChar == '}' && lastSplitChar == '{')
                    item.text = "";
                if (item.text == null && curChar == ',' && lastSplitChar == ',')
                    item.text = "";
                if (curChar == '{' && lastSplitChar == '}' && item.text?.Trim().IsNullOrEmpty() == true)
                    item.text = null; // supress
                if (curChar == '{' && lastSplitChar == ',' && item.text?.Trim().IsNullOrEmpty() == true)
                    item.text = null; // supress
                if (curChar == ',' && lastSplitChar == '}' && item.text?.Trim().IsNullOrEmpty() == true)
                    item.text = null; // supress
                if (curChar == '{' && lastSplitChar == ':' && item.text?.Trim().IsNullOrEmpty() == true)
                    item.text = null; // supress
                if (i == code.Length && lastSplitChar == '}' && item.text?.Trim().IsNullOrEmpty() == true)
                    item.text = null; // supress
                lastIndex = i + 1;
                lastSplitChar = curChar;
                return item;
            };


            {
                
                // Comments are stripped again here because ParseSingle reaches this method without
                // passing through ParseMultiple. For example, "say:hello,{x:1}" splits into
                // CommandName say, Child hello and Child x:1.
                code = Command<T>.RemoveComments(code);

                for (; index < code.Length; index++)
                {
                    var curCharacter = code[index];
                    var prevChar = index > 0 ? code[index - 1] : '\0';
                    var isInsideQuotes = Command<T>.CheckInsideQuotes(curCharacter, prevChar, ref insideDoubleQuotes, ref insideQuotes);

                    // Characters inside quotes are skipped, so ':', ',' and braces in "a:b" or
                    // 'x,y' never split the statement.
                    if (isInsideQuotes)
                        continue;

                    // only the first top level ':' ends the command name,
                    // any later ':' belongs to the arguments
                    if (curCharacter == ':' && bracketCount == 0 && !arg0)
                    {
                        // 'name!:' denotes a group
                        var isAnonymousGroup = prevChar == '!';
                        // For "g!:a", the name slice ends before the '!' so the group is named g.
                        // lastIndex is then moved past the ':', so the child starts at a.
                        if (isAnonymousGroup)
                        {
                            list.Add(split(index - 1, SplitType.Group));
                            // skip the ':' following the '!'
                            lastIndex++;
                        }
                        else
                        {
                            // normal commands
                            list.Add(split(index, SplitType.CommandName));
                        }
                        arg0 = true;
                        continue;
                    }

                    if (curCharacter == ',' && bracketCount == 0)
                    {
                        // The first top-level ',' when nothing has been split yet, as in "a,b",
                        // emits an empty Group marker. The node then becomes an unnamed group with
                        // children a and b.
                        if (arg0 == false && lastIndex == 0)
                        {
                            // a top level ',' before any ':' makes this an unnamed group
                            arg0 = true;
                            list.Add(new SplitResult { text = "", type = SplitType.Group });
                        }
                        list.Add(split(index, SplitType.Child));
                        continue;
                    }

                    if (curCharacter == '{')
                    {
                        // Only the outermost braces split. Inner braces just change the depth, so
                        // nested code stays inside one child slice.
                        if (bracketCount == 0)
                            list.Add(split(index, SplitType.Child));
                        bracketCount++;
                        continue;
                    }

                    if (curCharacter == '}')
                    {
                        bracketCount--;
                        if (bracketCount == 0) // child is done
                            list.Add(split(index, SplitType.Child));
                        continue;
                    }
                }
                // split any remains: text if nothing was split before, otherwise a child
                SplitResult last;
                // With no ':' and nothing split, the whole statement is pure text; otherwise the
                // remainder after the last delimiter becomes the final child.
                if (arg0 == false && lastIndex <= 0)
                    last = split(code.Length, SplitType.Text);
                else
                    last = split(code.Length, SplitType.Child);
                list.Add(last);
            }

            IEnumerator<SplitResult> e = list.GetEnumerator();
            while (e.MoveNext())
                yield return e.Current;
        }

        /// <summary>
        /// Updates the quote state for one character and reports whether it lies inside quotes.
        /// While inside double quotes, single quotes do not toggle, and a quote preceded by a
        /// backslash never toggles. The opening quote reports true and the closing quote reports
        /// false, so callers treat the closing quote as outside text.
        /// </summary>
        public static bool CheckInsideQuotes(char c, char prevChar, ref bool insideDoubleQuotes, ref bool insideQuotes)
        {
            if (c == '"' && prevChar != '\\')
                insideDoubleQuotes = !insideDoubleQuotes;
            if (insideDoubleQuotes)
                return true;

            if (c == '\'' && prevChar != '\\')
                insideQuotes = !insideQuotes;
            if (insideQuotes)
                return true;
            return false;
        }

        /// <summary>
        /// Removes each '//' found outside quotes up to, but not including, the next newline, or to
        /// the end of the text if there is none. "a:b // hi\nc" becomes "a:b \nc", and the scan
        /// continues after that newline.
        /// </summary>
        public static string RemoveComments(string code)
        {
            var insideQuotes = false;
            var insideDoubleQuotes = false;
            for (var i = 0; i < code.Length; i++)
            {
                var curC = code[i];
                var prevC = i > 0 ? code[i - 1] : default;
                var insideAnyQuotes = Command<T>.CheckInsideQuotes(curC, prevC, ref insideDoubleQuotes, ref insideQuotes);
                if (insideAnyQuotes)
                    continue;
                if (curC =='/' && TryGetChar(code, i+1) == '/')
                {
                    // found comment start, remove everything up to the end of the line
                    var endIndex = Command<T>.MoveIndexToFindChar(code, i, '\n');
                    code = code.Remove(i, endIndex - i);
                }
            }
            return code;
        }
        
        // never throws exception or boundary overlfow
        private static char TryGetChar(string str, int i) 
            => i < 0 || i >= str.Length ? '\0' : str[i];
        /// <summary>
        /// Returns the index of the first untilChar at or after curIndex, or the string length if
        /// there is none.
        /// </summary>
        private static int MoveIndexToFindChar(string str, int curIndex, char untilChar)
        {
            while (curIndex < str.Length)
            {
                if (str[curIndex] == untilChar)
                    break;
                curIndex++;
            }
            return curIndex;
        }
        // splits code by top level ';' outside of brackets and quotes
        private static IEnumerable<string?> SplitByBracket(string code)
        {
            // A ';' ends a statement only at brace depth 0 and outside quotes: "x:{a;b};c" yields
            // "x:{a;b}" and "c".
            if (code == null)
                yield break;

            var lastIndex = 0;

            var bracketCount = 0;
            var insideQuotes = false;
            var insideDoubleQuotes = false;


            // Returns the text before position i and moves lastIndex past the ';'. When the ';' is
            // at position 0, nothing precedes it and null is returned.
            Func<int, string?> split = (int i) =>  {
                if (i == 0) // nothing before the first char
                    return null;
                var ret = Command<T>.SubStringByIndex(code, lastIndex, i - 1);
                lastIndex = i + 1; // if now char is ';' 'then we should skip it without returning any substring
                return ret;
            };

            for (var i = 0; i < code.Length; i++)
            {
                var c = code[i];
                var prev = i > 0 ? code[i - 1] : default;
                var checkInsideQuotes = Command<T>.CheckInsideQuotes(c, prev, ref insideDoubleQuotes, ref insideQuotes);
                if (checkInsideQuotes)
                    continue;
                switch (c)
                {
                        case ';':
                        if (bracketCount != 0)
                            continue;
                        yield return split(i);
                        continue;
                    case '{':
                        bracketCount++;
                        continue;
                    case '}':
                        bracketCount--;
                        continue;
                }
            }
            
            // The piece after the last top-level ';' is always yielded. When the code ends with
            // ';', ParseMultiple drops that piece if it is null or blank.
            yield return Command<T>.SubStringByIndex(code, lastIndex, code.Length - 1);
        }
        #region val
        /// <summary>
        /// Values are read from the serialized code, so a pure-text node written as '5' yields 5
        /// without its quotes.
        /// </summary>
        public virtual string valueString => code;
        /// <summary>
        /// Parses the text as a float and truncates toward zero: "3.9" gives 3, "-2.5" gives -2,
        /// and non-numeric text gives 0.
        /// </summary>
        public virtual int valueInt => (int)Command<T>.TryParseFloat(valueString);
        public virtual float valueFloat => Command<T>.TryParseFloat(valueString);
        /// <summary>
        /// Compares the lowercased text with "true"; anything else, including null, gives false.
        /// </summary>
        public virtual bool valueBool => valueString?.ToLower() == "true";
        public virtual Vector3 valueVector3 => this.GetValueByType<Vector3>();

        /// <summary>
        /// A type without an entry in the lookup returns the node itself, so asking for the node's
        /// own type yields this node.
        /// </summary>
        public virtual object? GetValueByType(Type? type)
        {
            if (type != null && getValueByTypeLookup.TryGetValue(type, out var getValueFunc))
                return getValueFunc(this);
            return this;
        }
        public virtual TType? GetValueByType<TType>()
        {
            object? value = GetValueByType(typeof(TType));
            if (value is TType type)
                return type;
            return default;
        }

        // so you can directly use code as valueString, both functionality supported.
        public static implicit operator string?(Command<T> v) => v == null ? null : v.code;
        /// <summary>
        /// A null node converts to 0, false or null instead of throwing. valueVector3 relies on
        /// this, so a missing child reads as 0.
        /// </summary>
        public static implicit operator float(Command<T> v) => v == null ? default : v.valueFloat;
        public static implicit operator int(Command<T> v) => v == null ? default : v.valueInt;
        public static implicit operator bool(Command<T> v) => v == null ? default : v.valueBool;
        public static implicit operator Command<T>?(string? v) => (Command<T>?)Command<T>.Parse(v);
        public static implicit operator Command<T>(int v) => (Command<T>?)Command<T>.Parse(v.ToString());
        /// <summary>
        /// Written with the invariant culture to match TryParseFloat, so 1.5f becomes "1.5"
        /// whatever the locale.
        /// </summary>
        public static implicit operator Command<T>(float v) => (Command<T>?)Command<T>.Parse(v.ToString(CultureInfo.InvariantCulture));
        /// <summary>
        /// bool.ToString gives True or False; lowercasing matches the "true" that valueBool
        /// compares against.
        /// </summary>
        public static implicit operator Command<T>(bool v) => (Command<T>?)Command<T>.Parse(v.ToString().ToLower());
        #endregion
        #region misc
        public override string? ToString() => code;
        #endregion
        /// <summary>
        /// Parses with the invariant culture and allows thousands separators, so "1,000" gives 1000
        /// and "1.5" gives 1.5. On failure it returns defaultValue.
        /// </summary>
        static float TryParseFloat(string str, float defaultValue = 0.0f)
        {
            if (!float.TryParse(str, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out float result))
                result = defaultValue;
            return result;
        }
        #region debug
        /// <summary>
        /// Produces one line per node in pre-order, joined with newlines. The color tags use Unity
        /// rich-text syntax.
        /// </summary>
        public string? ToDebugString(Func<T, string?>? nodeStringSelector = null) 
            => ToDebugStrings(this, 0, nodeStringSelector).ToArray().JoinStrings("\n");
        private static IEnumerable<string> ToDebugStrings(Command<T> node, int level, Func<T, string?>? nodeStringSelector)
        {
            if (node == null)
                yield break;
            yield return AddColorTag(node.GetIndexPath(), "gray") 
                    + " " + node.ToDebugStringNoChildren() 
                    + " " + nodeStringSelector?.Invoke((T)node);
            if (node.m_children != null)
            {
                foreach (var child in node.m_children)
                    foreach (var str in Command<T>.ToDebugStrings(child, level + 1, nodeStringSelector))
                        yield return str;
            }
        }
        /// <summary>
        /// Shows a command in blue with a trailing ':', a group by its name in green, and text as
        /// its plain name.
        /// </summary>
        public virtual string? ToDebugStringNoChildren()
        {
            if (isCommand)
                return AddColorTag(name + ":", "blue");
            if (isGroup)
                return AddColorTag(name, "green");
            return name;
        }
        private static string AddColorTag(string text, string colorCode)
            => "<color=" +  colorCode + ">" + text + "</color>";
        
        /// <summary>
        /// The path starts at the root, whose entry is -1 because it has no parent: the second
        /// child of the root's first child prints -1/0/1.
        /// </summary>
        protected string GetIndexPath() 
            => EnumIndices(this).Select(x=>x.ToString()).JoinStrings("/");
        protected static IEnumerable<int> EnumIndices(Command<T> node)
        {
            if (node == null)
                yield break;
            foreach (var index in Command<T>.EnumIndices((Command<T>)node.parent))
                yield return index;
            yield return ((Command<T>)node.parent)?.m_children?.FindIndex(x=>x==node) ?? -1;
        }
        #endregion

        #region getValueByTypeLookup
        // edit this dict if want support more (struct) types
        private static Dictionary<Type, Func<Command<T>, object?>?> getValueByTypeLookup 
            = new Dictionary<Type, Func<Command<T>, object?>?>
        {
            { typeof(string), (cmd) => cmd.valueString },
            { typeof(float), (cmd) => cmd.valueFloat },
            { typeof(int), (cmd) => cmd.valueInt },
            { typeof(bool), (cmd) => cmd.valueBool },
            // nullable
            { typeof(float?), (cmd) => cmd.valueFloat },
            { typeof(int?), (cmd) => cmd.valueInt },
            { typeof(bool?), (cmd) => cmd.valueBool },
            // your own extensions below
            { typeof(Vector3), (cmd) => {
                    // Each component comes from the child's float value, and a missing child
                    // converts to 0, so "v:1,2" gives (1, 2, 0).
                    return new Vector3((float)(Command<T>)cmd.child0!, (float)(Command<T>)cmd.child1!, (float)(Command<T>)cmd.child2!);
                }
            }, 
        };
        #endregion
    }
}
