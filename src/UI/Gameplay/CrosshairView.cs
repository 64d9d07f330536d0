/*
 * Draws a filled circle as a UI graphic, sized to the smaller side of its rect and tinted with the
 * graphic's color, built as a fan of triangles around the center vertex.
 */
using UnityEngine;
using UnityEngine.UI;

namespace _Project.Develop.Runtime.UI.Gameplay
{
  public class CrosshairView : MaskableGraphic
  {
    private const int Segments = 32;

    protected override void OnPopulateMesh(VertexHelper vertices)
    {
      vertices.Clear();
      var rect = rectTransform.rect;
      var center = rect.center;
      var radius = Mathf.Min(rect.width, rect.height) * 0.5f;

      vertices.AddVert(center, color, Vector2.zero);
      for (var i = 0; i < Segments; i++)
      {
        var angle = i * Mathf.PI * 2f / Segments;
        var position = center + new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * radius;
        vertices.AddVert(position, color, Vector2.zero);
      }

      // Triangle i joins the center to rim vertices i+1 and the next one; for i = 31 the modulo
      // gives (0, 32, 1), which closes the fan.
      for (var i = 0; i < Segments; i++)
        vertices.AddTriangle(0, i + 1, (i + 1) % Segments + 1);
    }
  }
}
