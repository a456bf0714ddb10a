/*
 * Immediate-mode Unity IMGUI widgets: a kanban board with drag and drop between columns, column
 * descriptors for kanbans and tables, a filterable tree view with selection and double-click, and
 * static drawing helpers for colored boxes, buttons, sprites, tables and line charts. GUIKanban
 * and GUITreeView keep state between OnGUI passes, so they must be drawn on every event, not only
 * on Repaint, because clicks and painting arrive in separate events. Their painting goes through
 * GUIUtil.Box, which swaps GUI.backgroundColor and a shared style's text color and then restores
 * both. Drag state in GUIKanban is static and shared by every board, so an item dragged from one
 * board can be dropped on another.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GameCore
{
    /// <summary>
    /// Columns sit side by side and items are only counted, never stored: callers supply the count
    /// per column and paint item content through onDrawItem.
    /// </summary>
    public class GUIKanban
    {
        /// <summary>
        /// The source board is passed because the drag state is shared by all boards, so the board
        /// receiving the drop may not own the dragged item.
        /// </summary>
        public delegate void DropDelegate(
            GUIKanban sourceKanban,
            int sourceColumn,
            int sourceIndex,
            int targetColumn,
            int targetIndex);

        public GUIKanbanColumn[] columns;

        /// <summary>
        /// A column or index of -1 means no drag is in progress.
        /// </summary>
        private class DragState
        {
            public GUIKanban sourceKanban;
            public int sourceColumn = -1;
            public int sourceIndex = -1;
        }

        private List<Rect> columnRects = new List<Rect>();
        /// <summary>
        /// Static, so every GUIKanban reads and replaces the same drag; HandleDrop tests only
        /// sourceColumn, so any board's column can accept it.
        /// </summary>
        static DragState dragState = new DragState();

        public DropDelegate onDrop;
        public Action<int, int, Rect> onDrawItem;
        public Action<int, int, Rect> onClickItem;
        public Func<int, int, Color> getItemBackgroundColor;
        public Func<int, int> getColumnItemCount;

        /// <summary>
        /// Extra pixels above and below the visible range within which items are still painted when
        /// culling is on.
        /// </summary>
        public float cullingMargin = 100f;
        public float itemHeight = 22f;
        public float headerHeight = 22f;
        /// <summary>
        /// Holds the frame on which an unhandled drag is cleared; set to the next frame after a
        /// left MouseUp that no column consumed.
        /// </summary>
        int? clearDragFrameCount;

        public GUIKanban(GUIKanbanColumn[] columns, Func<int, int> getColumnItemCount)
        {
            this.columns = columns;
            this.getColumnItemCount = getColumnItemCount;
        }

        /// <summary>
        /// Reserves one layout row as tall as the tallest column and returns that height. Passing
        /// scrollPosition turns on culling: with scroll y 500 and Screen.height 800, items are
        /// painted only if they reach into 400..1400 once the 100px margin is applied.
        /// </summary>
        public float Draw(bool drawHeader = true, Vector2? scrollPosition = null)
        {
            var evt = Event.current;
            columnRects.Clear();

            var culled = scrollPosition != null;
            var cullMinY = culled ? scrollPosition.Value.y : float.MinValue;
            var cullMaxY = culled ? cullMinY + Screen.height : float.MaxValue;

            var columnHeights = new float[columns.Length];

            // Starting from the header height keeps an empty column's header visible; a column
            // with 5 items and 22px rows and header is 22 + 5 * 22 = 132 tall.
            var maxRowHeight = drawHeader ? headerHeight : 0f;
            for (var i = 0; i < columns.Length; i++)
            {
                // The count callback runs again per column below, so it must return the same count
                // within one Draw call.
                var count = getColumnItemCount(i);
                columnHeights[i] = (drawHeader ? headerHeight : 0) + count * itemHeight;
                if (columnHeights[i] > maxRowHeight)
                    maxRowHeight = columnHeights[i];
            }

            // Positions come from this reserved rect; during the Layout event it is a placeholder,
            // so only later events carry real positions.
            var row = GUILayoutUtility.GetRect(0, maxRowHeight);
            var x = row.x;
            var y = row.y;

            for (var i = 0; i < columns.Length; i++)
            {
                var col = columns[i];
                var colWidth = col.width;
                // Each column's rect spans the full row height, so the empty space under a short
                // column still accepts drops.
                var cellRect = new Rect(x, y, colWidth, maxRowHeight);
                columnRects.Add(cellRect);

                if (drawHeader)
                {
                    var headerRect = new Rect(x, y, colWidth, headerHeight);
                    // The header background is painted only on Repaint, but the header callback
                    // runs on every event so it can react to input.
                    if (evt.type == EventType.Repaint)
                        GUIUtil.Box(headerRect,
                            backgroundColor: col.headerColor);
                    col.drawHeader?.Invoke(headerRect);
                }

                var itemCount = getColumnItemCount(i);
                var itemY = y + (drawHeader ? headerHeight : 0f);

                for (var j = 0; j < itemCount; j++)
                {
                    var itemRect = new Rect(x, itemY, colWidth, itemHeight);
                    // With culling off the bounds are float.MinValue and float.MaxValue, so every
                    // item counts as in view.
                    var inView = itemRect.yMax >= cullMinY - cullingMargin &&
                                 itemRect.yMin <= cullMaxY + cullingMargin;

                    // Hit testing ignores culling, so clicks register on any item; only a
                    // left-button press starts a drag, while onClickItem below fires for any
                    // button.
                    if (evt.button == 0 && evt.type == EventType.MouseDown && itemRect.Contains(evt.mousePosition))
                    {
                        dragState.sourceKanban = this;
                        dragState.sourceColumn = i;
                        dragState.sourceIndex = j;
                    }

                    if (evt.type == EventType.MouseDown && itemRect.Contains(evt.mousePosition))
                    {
                        onClickItem?.Invoke(i, j, itemRect);
                    }

                    if (inView && evt.type == EventType.Repaint)
                    {
                        // Without a color callback items get a dark grey; the item being dragged
                        // by this board is passed through MultiplyRGB(2f) to set it apart.
                        var color = getItemBackgroundColor?.Invoke(i, j) ?? new Color(0.1f, 0.1f, 0.1f, 1f);
                        GUIUtil.Box(itemRect,
                            dragState.sourceKanban == this && dragState.sourceColumn == i && dragState.sourceIndex == j
                                ? color.MultiplyRGB(2f)
                                : color);
                        onDrawItem?.Invoke(i, j, itemRect);
                    }

                    itemY += itemHeight;
                }

                x += colWidth;
            }

            if (evt.type == EventType.Repaint)
            {
                // A 1-pixel strip along the bottom edge of each column's rect marks where the row
                // ends.
                for (var i = 0; i < columnRects.Count; i++)
                {
                    var rect = columnRects[i];
                    GUIUtil.Box(new Rect(rect.x, rect.yMax, rect.width, 1f),
                        backgroundColor: Color.white.SetA(0.1f));
                }
            }

            for (var i = 0; i < columnRects.Count; i++)
            {
                // Each column is a single drop target and the target index reported is always 0.
                HandleDrop(columnRects[i], i, 0);
            }

            // If the release fell on a column, HandleDrop already replaced the shared state, so
            // sourceColumn is -1 here and nothing is scheduled; otherwise the drag is cleared on
            // the next frame.
            if (evt.button == 0 && evt.type == EventType.MouseUp)
            {
                if (dragState.sourceKanban == this && dragState.sourceColumn != -1)
                {
                    clearDragFrameCount = Time.frameCount + 1;
                }
            }

            // Matching on equality means the reset happens in the Draw call made on exactly that
            // frame.
            if (clearDragFrameCount == Time.frameCount)
            {
                dragState = new DragState();
                clearDragFrameCount = null;
            }

            // Only the board that owns the drag paints the preview, a 100x20 rect centred on the
            // mouse that reuses onDrawItem with the source coordinates.
            if (dragState.sourceKanban == this &&
                dragState.sourceColumn != -1 &&
                evt.type == EventType.Repaint)
            {
                var previewRect = new Rect(
                    evt.mousePosition.x - 50f,
                    evt.mousePosition.y - 10f,
                    100f,
                    20f
                );
                onDrawItem?.Invoke(
                    dragState.sourceColumn,
                    dragState.sourceIndex,
                    previewRect
                );
            }

            return maxRowHeight;
        }

        /// <summary>
        /// On a left MouseUp inside rect while any board has a drag active, onDrop fires and the
        /// shared state is replaced at once, so later columns and boards in the same event see no
        /// drag and cannot fire it again. While a drag is active, a yellow marker is drawn from the
        /// hovered column's rect.
        /// </summary>
        void HandleDrop(Rect rect, int destCol, int destIndex)
        {
            var evt = Event.current;

            if (evt.button == 0 &&
                evt.type == EventType.MouseUp &&
                dragState.sourceColumn != -1 &&
                rect.Contains(evt.mousePosition))
            {
                onDrop?.Invoke(dragState.sourceKanban, dragState.sourceColumn, dragState.sourceIndex, destCol,
                    destIndex);
                dragState = new DragState();
            }

            if (dragState.sourceIndex != -1 &&
                rect.Contains(evt.mousePosition))
            {
                GUIUtil.Box(rect.AddY(rect.height).SetSizeY(2f), backgroundColor: Color.yellow);
            }
        }
    }

    /// <summary>
    /// Settings for one kanban column: its width, header color and an optional header drawing
    /// callback that receives the header rect.
    /// </summary>
    public class GUIKanbanColumn
    {
        public Action<Rect> drawHeader;
        public Color headerColor;
        public Color itemColor;
        public float width;

        /// <summary>
        /// The default header color is the same one GUIUtil.Table uses for its header row.
        /// </summary>
        public static GUIKanbanColumn Create(
            Action<Rect> drawHeader,
            float width,
            Color? headerColor = null)
        {
            return new GUIKanbanColumn
            {
                drawHeader = drawHeader,
                width = width,
                headerColor = headerColor ?? new Color(0.2f, 0.2f, 0.5f, 1),
            };
        }
    }

    /// <summary>
    /// Describes one table column for GUIUtil.Table; drawCell receives the zero-based data row, not
    /// counting the header row.
    /// </summary>
    public class GUITableColumn
    {
        public string header;
        public Action<int> drawCell;
        public float width;

        /// <summary>
        /// Wraps a value getter in a layout label; a null value passes a null string to the label.
        /// </summary>
        public static GUITableColumn Create(string header, float width, Func<int, object> getValue)
        {
            return Create(header, width, (i) => GUILayout.Label(getValue(i)?.ToString()));
        }

        public static GUITableColumn Create(
            string header,
            float width,
            Action<int> drawCell)
        {
            return new GUITableColumn
            {
                header = header,
                width = width,
                drawCell = drawCell
            };
        }
    }

    /// <summary>
    /// Draws an IGUITreeNode hierarchy in a scroll view with fold buttons, a case-insensitive name
    /// filter, a highlighted selection and double-click detection. Scroll position, selection and
    /// the last click persist between calls.
    /// </summary>
    public class GUITreeView
    {
        /// <summary>
        /// Maximum gap in seconds between two clicks on the same node for them to count as a
        /// double-click.
        /// </summary>
        const double DoubleClickInterval = 0.3;
        readonly GUIStyle _labelStyle;
        IGUITreeNode _root;
        IGUITreeNode _selectedNodeField;
        IGUITreeNode _lastClickedNode;
        Vector2 _scrollPos;
        double _lastClickTime;
        readonly Color _selectedColor = new Color(0.24f, 0.49f, 0.9f, 0.5f);

        // Events
        public Action<IGUITreeNode> onNodeSelected;
        public Action<IGUITreeNode> onNodeDoubleClicked;

        // Node display customization
        public Func<IGUITreeNode, string> getNodeDisplayName;
        public Func<IGUITreeNode, string> getNodeStatusIcon;
        public Func<IGUITreeNode, bool> canExpand;

        public GUITreeView()
        {
            // Unity only allows reading GUI.skin inside OnGUI, so the view has to be constructed
            // there; richText lets names and status icons carry rich-text tags.
            _labelStyle = new GUIStyle(GUI.skin.label)
            {
                richText = true
            };
        }

        // Set root node
        public void SetRoot(IGUITreeNode root)
        {
            _root = root;
        }

        // Selected node
        public IGUITreeNode selectedNode => _selectedNodeField;

        // Search filter
        string _searchFilterField = "";

        public string searchFilter
        {
            get => _searchFilterField;
            // Null becomes empty, which DrawNode treats as no filter.
            set => _searchFilterField = value ?? "";
        }

        // Draw toolbar (optional)
        public void DrawToolbar()
        {
            // The text field writes straight into the filter, so the next Draw applies it.
            GUILayout.BeginHorizontal();

            // Search box
            GUILayout.Label("Search:", GUILayout.Width(55));
            // Naming the field lets the Clear button put keyboard focus back on it.
            GUI.SetNextControlName("SearchFilter");
            _searchFilterField = GUILayout.TextField(_searchFilterField, GUILayout.Width(150));
            if (GUILayout.Button("Clear", GUILayout.Width(45)))
            {
                _searchFilterField = "";
                GUI.FocusControl("SearchFilter");
            }

            GUILayout.Space(10);
            GUILayout.FlexibleSpace();

            // Buttons
            if (GUILayout.Button("Expand All", GUILayout.Width(80)))
            {
                // With no root set, SetFoldState returns at once.
                SetFoldState(_root, true);
            }

            if (GUILayout.Button("Collapse", GUILayout.Width(70)))
            {
                SetFoldState(_root, false);
            }

            GUILayout.EndHorizontal();
        }

        // Draw tree
        public void Draw()
        {
            if (_root == null)
            {
                GUILayout.Label("No data");
                return;
            }

            _scrollPos = GUILayout.BeginScrollView(_scrollPos);
            DrawNode(_root);
            GUILayout.EndScrollView();
        }

        // Set fold state for node tree (recursive)
        public void SetFoldState(IGUITreeNode node, bool expand)
        {
            // Visits every descendant depth-first, including nodes currently hidden by the filter
            // or a collapsed parent.
            if (node == null)
            {
                return;
            }

            node.foldout = expand;
            foreach (var child in node.children)
            {
                SetFoldState(child, expand);
            }
        }

        // Get node display name (can be customized)
        string GetDisplayName(IGUITreeNode node)
        {
            // The fallback also applies when the callback itself returns null.
            return getNodeDisplayName?.Invoke(node) ?? node.name;
        }

        // Get status icon (can be customized)
        string GetStatusIcon(IGUITreeNode node)
        {
            // An empty icon still leaves the leading space added in DrawNode.
            return getNodeStatusIcon?.Invoke(node) ?? "";
        }

        // Check if node can be expanded (can be customized)
        bool CanNodeExpand(IGUITreeNode node)
        {
            // The callback's result is always used when one is set; node.hasChild is read only
            // when none is assigned.
            return canExpand?.Invoke(node) ?? node.hasChild;
        }

        // Recursively draw single node
        void DrawNode(IGUITreeNode node)
        {
            // Check if filter conditions are met (case-insensitive)
            if (!string.IsNullOrEmpty(_searchFilterField))
            {
                // A node stays visible if its own name matches or any descendant's does, so
                // ancestors of a match remain on screen. Each child is tested on its own, so
                // non-matching children of a matching node are hidden; with filter "foo", a parent
                // "root" shows because of child "foobar", which itself appears only while "root"
                // is expanded.
                var displayName = GetDisplayName(node);
                if (displayName.IndexOf(_searchFilterField, StringComparison.OrdinalIgnoreCase) < 0)
                {
                    if (!HasMatchingChild(node, _searchFilterField))
                    {
                        return;
                    }
                }
            }

            GUILayout.BeginHorizontal();

            // Indentation and fold button
            GUILayout.Space(20 * node.depth);
            if (CanNodeExpand(node))
            {
                var toggle = node.foldout ? "-" : "+";
                if (GUILayout.Button($"<color=grey>{toggle}</color>", GUILayout.Width(20)))
                {
                    node.foldout = !node.foldout;
                }
            }
            else
            {
                GUILayout.Space(20);
            }

            var content = new GUIContent(GetStatusIcon(node) + " " + GetDisplayName(node));
            // The selection highlight is painted first and the label on top of it; then a
            // style-less button over the same rect captures clicks without drawing anything.
            var rect = GUILayoutUtility.GetRect(content, _labelStyle);
            if (_selectedNodeField == node)
            {
                GUIUtil.Box(rect, _selectedColor);
            }

            GUI.Label(rect, content, _labelStyle);
            if (GUI.Button(rect, "", GUIStyle.none))
            {
                _selectedNodeField = node;
                onNodeSelected?.Invoke(node);

                // Handle double click
                var clickTime = DateTime.Now.TimeOfDay.TotalSeconds;
                if (_lastClickedNode == node && clickTime - _lastClickTime < DoubleClickInterval)
                {
                    onNodeDoubleClicked?.Invoke(node);
                    _lastClickedNode = null;
                }
                else
                {
                    _lastClickedNode = node;
                    _lastClickTime = clickTime;
                }
            }

            GUILayout.EndHorizontal();

            // Recursively draw children (only when expanded)
            if (node.foldout)
            {
                // Collapsed nodes skip their subtree entirely, including any filter matches inside
                // it.
                foreach (var childNode in node.children)
                {
                    DrawNode(childNode);
                }
            }
        }

        // Recursively check if any child node matches filter conditions
        bool HasMatchingChild(IGUITreeNode node, string filter)
        {
            // Searches every descendant regardless of fold state and stops at the first match.
            foreach (var child in node.children)
            {
                if (GetDisplayName(child).IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return true;
                }

                if (HasMatchingChild(child, filter)) // Recursively check
                {
                    return true;
                }
            }

            return false;
        }
    }

    /// <summary>
    /// Static drawing helpers shared by the widgets above; they use a flat white-textured style so
    /// GUI.backgroundColor alone sets a box's color.
    /// </summary>
    public static class GUIUtil
    {
        public static readonly Texture2D whiteTexture = Texture2D.whiteTexture;
        /// <summary>
        /// The white background multiplied by GUI.backgroundColor gives a box exactly the requested
        /// color.
        /// </summary>
        public static readonly GUIStyle boxStyle = new GUIStyle
        {
            normal = new GUIStyleState
            {
                background = whiteTexture
            }
        };

        /// <summary>
        /// Reused to measure tooltip text without allocating new content each call.
        /// </summary>
        static GUIContent tempContent = new GUIContent();

        static Material _mat;

        /// <summary>
        /// Lazily builds the material Line draws with and caches it; Unity's overloaded null check
        /// also recreates it after the material is destroyed.
        /// </summary>
        static Material mat
        {
            get
            {
                Material _res = _mat != null ? _mat : new Material(Shader.Find("Sprites/Default"));
                _mat = _res;
                return _res;
            }
        }


        /// <summary>
        /// A 150px label, a slider and a 50px text field on one row. The text field is rebuilt from
        /// value on every call, so the caller must pass the returned value back in as the next
        /// value for typed input to stick.
        /// </summary>
        public static float SliderField(string label, float value, float min, float max)
        {
            using (new GUILayout.HorizontalScope())
            {
                GUILayout.Label(label, GUILayout.Width(150));
                float newVal = GUILayout.HorizontalSlider(value, min, max);

                string controlName = "textField";
                GUI.SetNextControlName(controlName);
                var tempVal = GUILayout.TextField(value.ToString(), GUILayout.Width(50));
                if (GUI.GetNameOfFocusedControl() == controlName) //确保只解析焦点控件，保障输入体验
                {
                    float.TryParse(tempVal, out newVal);
                }

                return newVal;
            }
        }

        public static void Table(GUITableColumn[] columns, int rowCount)
        {
            // Adds one row for the header: rowCount 3 draws rows 0..3, the header at row 0 and
            // drawCell(0..2) for the data.
            Table(columns.Length, rowCount + 1, col => columns[col].width, (col, row) =>
            {
                var column = columns[col];
                if (row == 0)
                {
                    Box(backgroundColor: new Color(0.2f, 0.2f, 0.5f, 1), content: column.header);
                }
                else
                {
                    column.drawCell(row - 1);
                }
            });
        }

        /// <summary>
        /// Each row is a horizontal scope requested at 20px high and each cell a vertical scope of
        /// its column width, never narrower than 20px; the width callback runs once per cell.
        /// </summary>
        public static void Table(int colCount, int rowCount, Func<int, float> getColumnWidth, Action<int, int> drawCell)
        {
            for (var row = 0; row < rowCount; row++)
            {
                using (new GUILayout.HorizontalScope(GUILayout.Height(20)))
                {
                    for (var col = 0; col < colCount; col++)
                    {
                        var width = getColumnWidth(col);
                        width = Mathf.Max(width, 20f);
                        using (new GUILayout.VerticalScope(GUILayout.Width(width)))
                        {
                            drawCell(col, row);
                        }
                    }
                }
            }
        }

        public static void Sprite(Sprite sprite, float width = 20, float height = 20)
        {
            // Reserves a fixed-size layout rect and draws the sprite into it.
            Sprite(GUILayoutUtility.GetRect(width, height, GUILayout.Width(width), GUILayout.Height(height)), sprite);
        }

        static public void Sprite(Rect rect, Sprite sprite)
        {
            if (sprite == null)
                return;

            // Converts the sprite's pixel rect to normalized texture coordinates: a 32x32 rect at
            // (64,0) in a 128x128 texture gives (0.5, 0, 0.25, 0.25).
            var tex = sprite.texture;
            var rt = sprite.textureRect;
            var uvRect = new Rect(
                rt.x / tex.width,
                rt.y / tex.height,
                rt.width / tex.width,
                rt.height / tex.height
            );

            GUI.DrawTextureWithTexCoords(rect, tex, uvRect);
        }

        static public void Box(
            Color backgroundColor,
            string content = null,
            Color? textColor = null)
        {
            // An empty label reserves a layout slot and GetLastRect reads back its rect, so the
            // box takes the size of an empty label.
            GUILayout.Label((string)null);
            var rect = GUILayoutUtility.GetLastRect();
            Box(rect, backgroundColor, content, textColor);
        }

        static public void Box(
            Rect rect,
            string content = null,
            Color? textColor = null)
        {
            // A null background color means the core overload paints black.
            Box(rect, default(Color?), content, textColor);
        }

        /// <summary>
        /// Saves GUI.backgroundColor and the shared boxStyle text color, draws, then restores both
        /// so the caller's GUI state is unchanged; defaults are a black background and white text.
        /// </summary>
        static public void Box(
            Rect rect,
            Color? backgroundColor,
            string content = null,
            Color? textColor = null)
        {
            var backgroundColorTemp = GUI.backgroundColor;
            GUI.backgroundColor = backgroundColor ?? Color.black;
            var textColorTemp = boxStyle.normal.textColor;
            boxStyle.normal.textColor = textColor ?? Color.white;
            GUI.Box(rect, content, boxStyle);
            GUI.backgroundColor = backgroundColorTemp;
            boxStyle.normal.textColor = textColorTemp;
        }

        public static void Tooltip(Vector2 pos, string contentStr)
        {
            tempContent.text = contentStr;
            // The box is sized to the text as boxStyle measures it and placed with its top-left
            // corner at pos.
            var size = boxStyle.CalcSize(tempContent);
            Box(new Rect(pos, size), contentStr);
        }

        static GUIStyle buttonStyle = new GUIStyle("button");

        static public bool Button(
            Color backgroundColor,
            string content = null,
            Color? textColor = null)
        {
            GUILayout.Label((string)null);
            var rect = GUILayoutUtility.GetLastRect();
            return Button(rect, backgroundColor, content, textColor);
        }

        /// <summary>
        /// Same save-and-restore pattern as Box, applied to the copied button style; returns true
        /// on the event in which the button is clicked.
        /// </summary>
        static public bool Button(
            Rect rect,
            Color backgroundColor,
            string content = null,
            Color? textColor = null)
        {
            var backgroundColorTemp = GUI.backgroundColor;
            GUI.backgroundColor = backgroundColor;
            var textColorTemp = buttonStyle.normal.textColor;
            buttonStyle.normal.textColor = textColor ?? Color.white;
            var result = GUI.Button(rect, content, buttonStyle);
            GUI.backgroundColor = backgroundColorTemp;
            buttonStyle.normal.textColor = textColorTemp;
            return result;
        }

        public static void Chart(Rect rect, IList<double> values, double min, double max, Color? color)
        {
            if (values == null || values.Count == 0)
                return;
            float step = rect.width / values.Count; // 每个数据点的间距

            Vector2 prevPoint = Vector2.zero;
            for (int i = 0; i < values.Count; i++)
            {
                double value = values[i];
                // 将数值映射到 0-1 范围（根据 min 和 max）
                double normalized = (value - min) / (max - min);
                // 将映射后的数值转换为矩形高度（从底部向上绘制）
                double height = normalized * rect.height;
                // 计算当前点的坐标：横坐标按数据顺序均匀分布，纵坐标 = 矩形底部 - height
                var currentPoint = new Vector2(rect.x + (i * step) + step / 2f, rect.y + rect.height - (float)height);
                if (i > 0)
                {
                    Line(prevPoint, currentPoint, 2f, color);
                    GUI.Label(new Rect(currentPoint.x - 10, currentPoint.y - 20, 2000, 20),
                        Util.FormatCount(value, 2));
                }

                prevPoint = currentPoint;
            }
        }

        /// <summary>
        /// Maps a 1x1 unit square onto a rotated rectangle: the first matrix column runs along the
        /// segment and the second is a perpendicular of length width, offset by half its length so
        /// the thickness is centred on the line. A(0,0) to B(10,0) with width 2 gives x from 0 to
        /// 10 and y from -1 to 1.
        /// </summary>
        public static void Line(Vector2 pointA, Vector2 pointB, float width, Color? color = null)
        {
            float dx = pointB.x - pointA.x;
            float dy = pointB.y - pointA.y;
            float distance = Mathf.Sqrt(dx * dx + dy * dy);

            // 退化线段：距离太小，直接跳过
            if (distance < 0.001f)
            {
                return;
            }

            float wx = width * dy / distance;
            float wy = width * dx / distance;

            Matrix4x4 m = Matrix4x4.identity;
            m.m00 = dx;
            m.m01 = -wx;
            m.m03 = pointA.x + 0.5f * wx;
            m.m10 = dy;
            m.m11 = wy;
            m.m13 = pointA.y - 0.5f * wy;

            Rect r = new Rect(0, 0, 1, 1);

            // The matrix is pushed and popped around the draw so later GL and GUI drawing keep
            // their own transform; the tint color is applied through the cached Sprites/Default
            // material.
            GL.PushMatrix();
            GL.MultMatrix(m);
            Graphics.DrawTexture(r, whiteTexture, r, 0, 0, 0, 0, color ?? Color.white, mat);
            GL.PopMatrix();
        }
    }
}
