/*
 * Draws a single quad that fills the graphic's rect, inset on each side by a fraction of its width
 * and height, in the graphic's tint. Callers set the two rates through write-only properties and
 * then call UpdateBackground, which marks the vertices dirty so Unity UI rebuilds the mesh through
 * OnPopulateMesh.
 */
using UnityEngine;
using UnityEngine.UI;

public class GraphicMiniMapBackground : Graphic
{
    private float backgroundReduceRateX;
    private float backgroundReduceRateY;

    public float BackgroundReduceRateX
    {
        set { this.backgroundReduceRateX = value; }
    }

    public float BackgroundReduceRateY
    {
        set { this.backgroundReduceRateY = value; }
    }

    public void UpdateBackground()
    {
        SetVerticesDirty();
    }

    private Vector2 InitPoint(Vector2 point)
    {
        // Maps a normalized point (0..1 across the rect) to local coordinates relative to the
        // pivot; e.g. a 200x100 rect with a centered pivot turns (0.25, 0) into (-50, -50).
        return Vector2.Scale(point - rectTransform.pivot, rectTransform.rect.size);
    }

    protected override void OnPopulateMesh(VertexHelper vh)
    {
        // At a rate of one half or more the rect collapses, so nothing is drawn.
        if (backgroundReduceRateX >= 0.5f || backgroundReduceRateY >= 0.5f)
        {
            vh.Clear();
            return;
        }

        Vector2 reduceVector2 = InitPoint(new Vector2(this.backgroundReduceRateX, this.backgroundReduceRateY));
        Vector2 reduceVector5 = InitPoint(new Vector2(1 - this.backgroundReduceRateX, this.backgroundReduceRateY));
        Vector2 reduceVector7 = InitPoint(new Vector2(this.backgroundReduceRateX, 1 - this.backgroundReduceRateY));
        Vector2 reduceVector8 = InitPoint(new Vector2(1 - this.backgroundReduceRateX, 1 - this.backgroundReduceRateY));

        vh.Clear();

        UIVertex vert = UIVertex.simpleVert;

        vert.position = reduceVector2;
        vert.color = color;
        vh.AddVert(vert);

        vert.position = reduceVector5;
        vert.color = color;
        vh.AddVert(vert);

        vert.position = reduceVector7;
        vert.color = color;
        vh.AddVert(vert);

        vert.position = reduceVector8;
        vert.color = color;
        vh.AddVert(vert);

        // Vertices go bottom-left, bottom-right, top-left, top-right, so the two triangles share
        // the 1–2 diagonal and together cover the inset rectangle.
        vh.AddTriangle(0, 1, 2);
        vh.AddTriangle(1, 2, 3);
    }
}
