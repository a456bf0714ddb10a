// Stand-in for UnityEngine.UI.Extensions (the Unity UI Extensions package): UILineRenderer holds its points and
// sprite; no line mesh is built or drawn.
namespace UnityEngine.UI.Extensions
{
	public class UILineRenderer : MaskableGraphic
	{
		public Sprite sprite { get; set; }
		public Vector2[] Points { get; set; } = new Vector2[0];
	}
}
