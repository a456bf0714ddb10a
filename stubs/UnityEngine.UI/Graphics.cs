// Stand-in for UnityEngine.UI (Unity UI): the graphics (Graphic, MaskableGraphic, Image, RawImage, RectMask2D),
// which hold their values; no mesh is built or drawn. VertexHelper keeps the vertices a mesh modifier hands it.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public interface IMaterialModifier
	{
		Material GetModifiedMaterial(Material baseMaterial);
	}

	public abstract class Graphic : UIBehaviour
	{
		static Material s_DefaultMaterial;

		Material m_Material;

		public Color color { get; set; } = Color.white;
		public bool raycastTarget { get; set; } = true;
		public RectTransform rectTransform => transform as RectTransform;

		public Material defaultMaterial => s_DefaultMaterial ??= new Material(Shader.Find("UI/Default"));

		public Material material
		{
			get => m_Material != null ? m_Material : defaultMaterial;
			set => m_Material = value;
		}

		// The material after every IMaterialModifier on the object has changed it.
		public virtual Material materialForRendering
		{
			get
			{
				var m = material;
				foreach (var modifier in GetComponents<IMaterialModifier>())
					m = modifier.GetModifiedMaterial(m);
				return m;
			}
		}

		// Nothing is drawn: a dirty mesh is never rebuilt.
		public void SetVerticesDirty() { }

		protected virtual void OnPopulateMesh(VertexHelper vh) => vh.Clear();
	}

	public abstract class MaskableGraphic : Graphic { }

	public class Image : MaskableGraphic
	{
		float m_FillAmount = 1;

		public Sprite sprite { get; set; }
		public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
		public bool preserveAspect { get; set; }
	}

	public class RawImage : MaskableGraphic
	{
		public Texture texture { get; set; }
		public Rect uvRect { get; set; } = new Rect(0, 0, 1, 1);
	}

	public class RectMask2D : UIBehaviour
	{
		public Vector2Int softness { get; set; }
	}

	public abstract class BaseMeshEffect : UIBehaviour
	{
		protected Graphic graphic => GetComponent<Graphic>();

		public abstract void ModifyMesh(VertexHelper vh);
	}

	public class VertexHelper
	{
		readonly List<UIVertex> vertices = new();
		readonly List<int> indices = new();

		public int currentVertCount => vertices.Count;

		public void Clear()
		{
			vertices.Clear();
			indices.Clear();
		}

		public void AddVert(Vector3 position, Color32 color, Vector2 uv0) =>
			vertices.Add(new UIVertex { position = position, color = color, uv0 = uv0 });

		public void AddTriangle(int idx0, int idx1, int idx2)
		{
			indices.Add(idx0);
			indices.Add(idx1);
			indices.Add(idx2);
		}

		// One vertex per triangle corner.
		public void GetUIVertexStream(List<UIVertex> stream)
		{
			stream.Clear();
			foreach (var i in indices)
				stream.Add(vertices[i]);
		}

		public void AddUIVertexTriangleStream(List<UIVertex> verts)
		{
			var start = vertices.Count;
			vertices.AddRange(verts);
			for (var i = 0; i < verts.Count; i++)
				indices.Add(start + i);
		}
	}
}
