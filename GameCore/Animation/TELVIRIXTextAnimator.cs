/*
 * Animates TextMeshPro text one character at a time by rewriting the UI mesh vertices. On each
 * mesh rebuild the animator reads the triangle stream, cuts it into six-vertex characters and
 * wraps every vertex in a helper that points back into the shared vertex list. Each registered
 * effector then rewrites vertices in turn, and the result replaces the mesh. Time advances in
 * Update or through Timeline's SetTime, and any change to it marks the vertices dirty so the mesh
 * is rebuilt. Characters play one after another, each starting when the previous one ends.
 */
namespace GameCore {
    using System.Collections.Generic;
    using TMPro;
    using UnityEngine;
    using UnityEngine.UI;
    using UnityEngine.Timeline;


    /// <summary>
    /// Links one vertex to its character; index is absolute in the owner's textVertices, and
    /// initialVertex keeps the value from before any effector ran.
    /// </summary>
    public struct AGSUIVertexHelper {
        public int index;

        public UIVertex initialVertex;

        public TELVIRIXTextChar character;
        
        /// <summary>
        /// Reads and writes straight through to the owner's textVertices list, so changes made here
        /// end up in the rebuilt mesh.
        /// </summary>
        public UIVertex vertex {
            get { return character.textVertices[index]; }
            set { character.textVertices[index] = value; }
        }
    }

    /// <summary>
    /// Holds the timing of one character; all other values come from the owner.
    /// </summary>
    public struct TELVIRIXTextChar {
        public const int charVertexCount = 6;

        /// <summary>
        /// 顶点索引
        /// </summary>
        public int charIndex;

        public TELVIRIXTextAnimator owner;

        private float? m_charStartTime;
        
        /// <summary>
        /// 获取顶点数组中的起始索引
        /// </summary>
        public int vertexStartIndex => charIndex * charVertexCount;
        /// <summary>
        /// Exclusive end index: for charIndex 2 the character covers vertices 12 to 17.
        /// </summary>
        public int vertexEndIndex => vertexStartIndex + charVertexCount;
        public List<UIVertex> textVertices => owner.textVertices;


        /// <summary>
        /// 一共有多少个字符
        /// </summary>
        public int charCount => owner.charCount;

        /// <summary>
        /// 是否为有效字符
        /// </summary>
        public bool isValid => owner != null;

        /// <summary>
        /// 上一个字符
        /// </summary>
        public TELVIRIXTextChar prevChar => owner.characters.Elem(charIndex - 1);

        /// <summary>
        /// 当前字符的动画时间
        /// </summary>
        public float charTime {
            // Progress of this character as a fraction of its own duration, not clamped. Example
            // with charDuration 1 and a start at 3: text time 3.5 gives 0.5, time 2 gives -1 and
            // time 5 gives 2. Zero-duration (empty) characters always return 0.
            get {
                var cd = charDuration;
                if(cd <= 0) {
                    return 0;
                }else {
                    var lt = this.textTime - charStartTime;
                    return lt / cd;
                }
            }
        }

        /// <summary>
        /// 文本的动画时间
        /// </summary>
        public float textTime => owner.time;

        /// <summary>
        /// 字符动画起始的时间
        /// </summary>
        public float charStartTime {
            // Start time is the sum of the durations of all earlier characters, found by walking
            // back through prevChar until a character with no owner is reached. With charDuration
            // 1 and one empty character among the first three, the fourth starts at 2.
            get {
                var prevChar = this.prevChar;

                if(m_charStartTime == null) {
                    m_charStartTime = prevChar.isValid ? (prevChar.charStartTime + prevChar.charDuration) : 0;
                }

                return m_charStartTime.Value;
            }
        }

        /// <summary>
        /// 字符动画的时长
        /// </summary>
        public float charDuration => isEmpty ? 0 : owner.charDuration;

        /// <summary>
        /// Set when the glyph's first two vertices share a position, as with a space. Such a
        /// character takes no time in the sequence.
        /// </summary>
        public bool isEmpty { get;set; }

        /// <summary>
        /// 当前字符
        /// </summary>
        public char character => owner.textComp.text.Elem(this.charIndex);
    }

    /// <summary>
    /// 进行文本动画
    /// </summary>
    public class TELVIRIXTextAnimator : BaseMeshEffect,ITimeControl {
        /// <summary>
        /// Two triangles per glyph quad in the vertex stream give six vertices per character.
        /// </summary>
        public const int charVertexCount = 6;
        
        /// <summary>
        /// 每个字符的动画时间
        /// </summary>
        public float charDuration = 1;

        public float time = 0;

        /// <summary>
        /// Counts every character, empty ones included, even though empty ones take zero time. With
        /// no vertices, or with charDuration 0, this is 0 and normalizedTime becomes a float
        /// division by zero.
        /// </summary>
        public float duration => charDuration * charCount;

        public float normalizedTime { get=> time / duration; set=> time = value * duration; }


        /// <summary>
        /// 顶点的辅助对象
        /// </summary>
        public List<AGSUIVertexHelper> vertexHelpers = new List<AGSUIVertexHelper>();
        public List<UIVertex> textVertices = new List<UIVertex>();
        public List<TELVIRIXTextChar> characters = new List<TELVIRIXTextChar>();

        public List<TELVIRIXTextEffector> effectors = new List<TELVIRIXTextEffector>();

        private TMP_Text m_text;

        public int charCount => textVertices.Count / charVertexCount;

        /// <summary>
        /// Unity's bool test on m_text makes a destroyed component count as missing, so the lookup
        /// runs again.
        /// </summary>
        public TMP_Text textComp {
            get {
                if(!m_text) {
                    return m_text = GetComponent<TMP_Text>();
                }
                return m_text;
            }
        }

        /// <summary>
        /// 活动播放
        /// </summary>
        public bool playbackOnEnable = true;

        public bool paused = true;

        /// <summary>
        /// With playbackOnEnable, each enable restarts from time 0 and unpauses.
        /// </summary>
        protected override void OnEnable() {
            base.OnEnable();

            if(this.playbackOnEnable) {
                Playback();
            }
        }

        public void Playback() {
            time = 0;
            paused = false;
        }

        public void SetDirty() {
            this.graphic.SetVerticesDirty();
        }

        /// <summary>
        /// Rebuilds the helper lists from scratch on each mesh update. The loop assumes the vertex
        /// count is a multiple of six, because it reads i+1. Effectors run in list order on the
        /// same vertices, so a later one sees an earlier one's output.
        /// </summary>
        public override void ModifyMesh(VertexHelper vh) {
            if(textComp == null) {
                return;
            }
            
            vh.GetUIVertexStream(textVertices);

            vertexHelpers.Clear();
            characters.Clear();

            //每6个顶点数组描述一个字符

            for(int i=0;i<textVertices.Count;i+=charVertexCount) {
                int charIndex = i / charVertexCount;

                var isEmpty = textVertices[i].position == textVertices[i+1].position;

                var telvirix = new TELVIRIXTextChar() {
                    charIndex = charIndex,
                    owner = this,
                    isEmpty = isEmpty
                };

                characters.Add(telvirix);

                for(int j = 0;j < charVertexCount;++j) {
                    var v = new AGSUIVertexHelper() {
                        character = telvirix,
                        index = i + j,
                    };

                    v.initialVertex = textVertices[i + j];

                    vertexHelpers.Add(v);
                }
            }

            for(int i=0;i<effectors.Count;++i) {
                effectors[i].UpdateVertices(ref vertexHelpers);
            }

            // Replaces the mesh with the modified list, written back as a triangle stream to match
            // how it was read.
            vh.Clear();
            vh.AddUIVertexTriangleStream(textVertices);
        }

        private float lastTime;

        /// <summary>
        /// The dirty check also catches time changes made by SetTime or by other code, so the mesh
        /// is only rebuilt when time really moved.
        /// </summary>
        void Update() {
            if(!paused) {
                time += Time.deltaTime;
            }

            if(lastTime != time) {
                this.graphic.SetVerticesDirty();
                lastTime = time;
            }
        }


        #region 时间播放接口
        /// <summary>
        /// Timeline sets the time directly; paused is not changed here.
        /// </summary>
        public void SetTime(double time) {
            this.time = (float)time;
        }

        public void OnControlTimeStart() {}

        public void OnControlTimeStop() {}
        #endregion
    }
}
