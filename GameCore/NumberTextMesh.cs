/*
 * Draws a double as one mesh with a textured quad for each character of its string form. The
 * sprites and the material are static and shared by every instance, and they load lazily through
 * the static loader delegates. Awake fills any cache entries that are still missing. SetNumber
 * stores the value and color, then calls Refresh. Refresh rebuilds the reused vertex, UV and
 * triangle lists and uploads them to this instance's own mesh. It then applies the color through a
 * MaterialPropertyBlock, so instances can share one material yet show different colors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GameCore
{
    /// <summary>
    /// 数字显示
    /// </summary>
    [RequireComponent(typeof(MeshRenderer))]
    [RequireComponent(typeof(MeshFilter))]
    public class NumberTextMesh : AgsBehaviour
    {
        private MeshFilter _meshFilter;
        public MeshFilter meshFilter => GetComponent<MeshFilter>(ref _meshFilter);

        private MeshRenderer _meshRenderer;
        public MeshRenderer meshRenderer => GetComponent<MeshRenderer>(ref _meshRenderer);

        /// <summary>
        /// Assigning this field alone does not change what is drawn; the mesh only updates when
        /// Refresh runs.
        /// </summary>
        public double number;

        public Color color = Color.white;

        /// <summary>
        /// Multiplies each sprite's pixel rect, so with size 1 a sprite 32 pixels wide gives a quad
        /// 32 units wide.
        /// </summary>
        public float size = 1;

        public float spacing;

        /// <summary>
        /// Indexed by digit value, so entry 0 draws '0'; entry 0's texture becomes the shared
        /// material's main texture.
        /// </summary>
        public static Sprite[] numberSprites;

        public static Sprite negativeSprite;

        public static Sprite plusSprite;

        public static Sprite dotSprite;

        public static Sprite commaSprite;

        public static Sprite eSprite;

        public static Material material;

        private Mesh _mesh;

        /// <summary>
        /// Created on first use and kept per instance, so each object owns its geometry.
        /// </summary>
        private Mesh mesh
        {
            get
            {

                if (_mesh != null)
                {
                    return _mesh;
                }

                return _mesh = new Mesh();
            }
        }

        private MaterialPropertyBlock _propertyBlock;

        /// <summary>
        /// Seeded from the renderer's current block on first use, so overrides already on the
        /// renderer are kept.
        /// </summary>
        private MaterialPropertyBlock propertyBlock => _propertyBlock ?? (_propertyBlock = CreatePropertyBlock());

        private double lastNumber;

        private MaterialPropertyBlock CreatePropertyBlock()
        {
            var _propertyBlock = new MaterialPropertyBlock();
            meshRenderer.GetPropertyBlock(_propertyBlock);
            return _propertyBlock;
        }

        public int sortingOrder
        {
            get => meshRenderer?.sortingOrder ?? 0;
            set
            {
                if (meshRenderer)
                {
                    meshRenderer.sortingOrder = value;
                }
            }
        }

        public string sortingLayerName
        {
            get => meshRenderer?.sortingLayerName;
            set
            {
                if (meshRenderer)
                {
                    meshRenderer.sortingLayerName = value;
                }
            }
        }

        private readonly List<Vector3> _vertices = new List<Vector3>();
        private readonly List<Vector2> _uv = new List<Vector2>();
        private readonly List<int> _triangles = new List<int>();

        public float lastRefreshTime { get; private set; }

        private void Awake()
        {
            TryCache();
        }

        /// <summary>
        /// These must be assigned before the first Awake; while they are null, every load returns
        /// null and Refresh returns early.
        /// </summary>
        public static Func<string, Sprite> loadSprite;
        public static Func<string, Material> loadMaterial;

        private static Sprite LoadSprite(string name)
        {
            return loadSprite?.Invoke(name);
        }

        private static Material LoadMaterial(string name)
        {
            return loadMaterial?.Invoke(name);
        }

        /// <summary>
        /// Only entries that are still null are loaded, so a later Awake can fill gaps left by an
        /// earlier one. When its check fails, all ten digit sprites are reloaded.
        /// </summary>
        private static void TryCache()
        {
            if (numberSprites == null || numberSprites.Elem(0) == null)
            {
                numberSprites = Enumerable.Range(0, 10).Select(i => LoadSprite("number_" + i)).ToArray();
            }

            if (negativeSprite == null)
            {
                negativeSprite = LoadSprite("number_negative");
            }

            if (plusSprite == null)
            {
                plusSprite = LoadSprite("number_plus");
            }

            if (dotSprite == null)
            {
                dotSprite = LoadSprite("number_dot");
            }

            if (commaSprite == null)
            {
                commaSprite = LoadSprite("number_comma");
            }

            if (eSprite == null)
            {
                eSprite = LoadSprite("number_e");
            }

            if (material == null)
            {
                material = LoadMaterial("worldUISprite");
            }
        }

        private static int id_Color = Shader.PropertyToID("_Color");


        public void SetNumber(double v, Color color)
        {
            number = v;
            this.color = color;
            Refresh();
        }

        public void SetNumber(double v)
        {
            SetNumber(v, color);
        }

        /// <summary>
        /// Returns without storing or applying the color when the scene's build index is -1 or
        /// lower, as for a prefab asset or a scene not in build settings.
        /// </summary>
        public void SetColor(Color color)
        {
            if (gameObject.scene.buildIndex <= -1)
            {
                return;
            }

            this.color = color;
            propertyBlock.SetColor(id_Color, color);
            meshRenderer.SetPropertyBlock(propertyBlock);
        }

        /// <summary>
        /// c - '0' maps '0'..'9' to indices 0..9. A letter gives an out-of-range index, which is
        /// caught and logged, and null is returned so Refresh skips that character.
        /// </summary>
        private static Sprite TryGetNumberSprite(char c)
        {
            try
            {
                return numberSprites[c - '0'];

            }
            catch (Exception e)
            {
                Debug.LogWarning($"{nameof(NumberTextMesh)}: unsupported char '{c}'\n{e}");
                return null;
            }
        }

        /// <summary>
        /// Returns early, keeping the previous mesh, until the ten digit sprites, both components
        /// and the material are available.
        /// </summary>
        public void Refresh()
        {
            if (numberSprites == null || numberSprites.Length != 10)
            {
                return;
            }

            if (meshFilter == null)
            {
                return;
            }

            if (meshRenderer == null)
            {
                return;
            }

            if (material == null)
            {
                return;
            }

            // Update the mesh for the new number/string
            string numberString = number.ToString();
            if (numberString == "infinity")
            {
                return;
            }

            // NaN leaves whatever was drawn before unchanged.
            if (numberString == "NaN")
            {
                return;
            }

            int length = numberString.Length;
            // Half the character count, which centres the row on the origin. For "123" with
            // spacing 10, quads start at x = -15, -5 and 5.
            float offsetX = length * 0.5f;

            // Initialize lists
            _vertices.Clear();
            _uv.Clear();
            _triangles.Clear();

            // Iterate over each character in the string
            for (int i = 0; i < length; i++)
            {
                char digitChar = numberString[i];
                var digitSprite = digitChar switch
                {
                    '.' => dotSprite,
                    ',' => commaSprite,
                    '-' => negativeSprite,
                    '+' => plusSprite,
                    'E' => eSprite,
                    _ => TryGetNumberSprite(digitChar),
                };

                // A skipped character still uses up its slot because i advances, which leaves a
                // gap in the row.
                if (digitSprite == null)
                {
                    continue;
                }

                // Calculate the size and position for this quad
                float digitWidth = digitSprite.rect.width * size;
                float digitHeight = digitSprite.rect.height * size;
                float offsetWidth = (i - offsetX) * spacing;
                float offsetHeight = 0;

                // Add vertices for this quad
                _vertices.Add(new Vector3(offsetWidth, offsetHeight, 0));
                _vertices.Add(new Vector3(offsetWidth + digitWidth, offsetHeight, 0));
                _vertices.Add(new Vector3(offsetWidth + digitWidth, offsetHeight + digitHeight, 0));
                _vertices.Add(new Vector3(offsetWidth, offsetHeight + digitHeight, 0));

                // Add UV coordinates for this quad
                var uv = digitSprite.uv;
                _uv.Add(uv[2]);
                _uv.Add(uv[3]);
                _uv.Add(uv[1]);
                _uv.Add(uv[0]);

                // Add triangles for this quad
                int vertexIndex = _vertices.Count - 4;
                _triangles.Add(vertexIndex);
                _triangles.Add(vertexIndex + 1);
                _triangles.Add(vertexIndex + 2);
                _triangles.Add(vertexIndex);
                _triangles.Add(vertexIndex + 2);
                _triangles.Add(vertexIndex + 3);
            }

            // Clearing first keeps the old triangles from pointing past the new, possibly shorter,
            // vertex list.
            mesh.Clear();
            mesh.SetVertices(_vertices);
            mesh.SetUVs(0, _uv);
            mesh.SetTriangles(_triangles, 0);

            // The material is shared, so this sets the texture for every instance.
            material.mainTexture = numberSprites[0].texture;

            meshFilter.sharedMesh = mesh;
            meshRenderer.sharedMaterial = material;
            // Pushes the color through the property block, leaving the shared material's own color
            // untouched.
            SetColor(color);
            lastRefreshTime = Time.time;
        }
    }
}
