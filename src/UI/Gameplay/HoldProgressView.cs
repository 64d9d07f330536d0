/*
 * Draws a ring-shaped progress indicator as a UI graphic: a faint full ring as the track with a
 * solid arc on top for the current progress, starting at the top and running clockwise.
 * SetProgress stores a clamped value and marks the mesh dirty, and Unity then calls OnPopulateMesh
 * to rebuild both arcs.
 */
using UnityEngine;
using UnityEngine.UI;

namespace _Project.Develop.Runtime.UI.Gameplay
{
  public class HoldProgressView : MaskableGraphic
  {
    private const int Segments = 64;

    /// <summary>
    /// Ring width in UI units, subtracted from the outer radius.
    /// </summary>
    [SerializeField] [Min(0.1f)] private float _thickness = 2f;

    private float _progress;

    public void SetProgress(float progress)
    {
      var clamped = Mathf.Clamp01(progress);
      // Skipping near-equal values avoids rebuilding the mesh on repeated events with the same
      // progress.
      if (Mathf.Approximately(_progress, clamped)) return;

      _progress = clamped;
      SetVerticesDirty();
    }

    protected override void OnPopulateMesh(VertexHelper vertices)
    {
      vertices.Clear();
      // At zero progress nothing is drawn, not even the track.
      if (_progress <= 0f) return;

      var rect = rectTransform.rect;
      var center = rect.center;
      var outerRadius = Mathf.Min(rect.width, rect.height) * 0.5f;
      // Clamped so a thickness larger than the radius gives a filled disc instead of a negative
      // inner radius.
      var innerRadius = Mathf.Max(0f, outerRadius - _thickness);

      var track = color;
      // The track uses a fifth of the graphic's alpha and is added first so the progress arc is
      // drawn over it.
      track.a *= 0.2f;
      AddArc(vertices, center, innerRadius, outerRadius, 1f, track);
      AddArc(vertices, center, innerRadius, outerRadius, _progress, color);
    }

    private static void AddArc(VertexHelper vertices, Vector2 center, float innerRadius,
      float outerRadius, float progress, Color tint)
    {
      // Segment count scales with the arc: progress 0.3 gives CeilToInt(19.2) = 20 segments, so 21
      // outer/inner vertex pairs.
      var segments = Mathf.CeilToInt(Segments * progress);
      if (segments == 0) return;

      var first = vertices.currentVertCount;
      for (var i = 0; i <= segments; i++)
      {
        var fraction = (float)i / segments;
        // The angle starts at π/2 (the top) and decreases, so the arc grows clockwise; fraction
        // runs 0 to 1 across the arc's share of a full turn.
        var angle = Mathf.PI * 0.5f - fraction * progress * Mathf.PI * 2f;
        var direction = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));

        vertices.AddVert(center + direction * outerRadius, tint, Vector2.zero);
        vertices.AddVert(center + direction * innerRadius, tint, Vector2.zero);
      }

      for (var i = 0; i < segments; i++)
      {
        // Vertices come in (outer, inner) pairs, so each segment's quad is start to start+3 split
        // into two triangles; indices are offset from first because the track arc's vertices come
        // before them.
        var start = first + i * 2;
        vertices.AddTriangle(start, start + 1, start + 2);
        vertices.AddTriangle(start + 1, start + 3, start + 2);
      }
    }
  }
}
