/*
 * Draws a rectangular frame whose outer edge is the full rect and whose inner hole is inset by
 * poisonRateX and poisonRateY fractions, filled in the graphic's tint. The rates are set through
 * write-only properties, and UpdatePoison marks the vertices dirty so OnPopulateMesh rebuilds the
 * ring.
 */
using UnityEngine;
using UnityEngine.UI;

public class GraphicMiniMapPoison : Graphic
{
    private float poisonRateX;
    private float poisonRateY;

    public float PoisonRateX
    {
        set { this.poisonRateX = value; }
    }

    public float PoisonRateY
    {
        set { this.poisonRateY = value; }
    }

    public void UpdatePoison()
    {
        SetVerticesDirty();
    }

    private Vector2 InitPoint(Vector2 point)
    {
        return Vector2.Scale(point - rectTransform.pivot, rectTransform.rect.size);
    }

    protected override void OnPopulateMesh(VertexHelper vh)
    {
        // A rate below 0.001 on either axis would give a band with almost no width, so the mesh is
        // emptied instead.
        if (poisonRateX < 0.001f || poisonRateY < 0.001f)
        {
            vh.Clear();
            return;
        }

        Vector2 vector0 = InitPoint(new Vector2(0, 0));
        Vector2 vector1 = InitPoint(new Vector2(1, 0));
        Vector2 vector2 = InitPoint(new Vector2(0, 1));
        Vector2 vector3 = InitPoint(new Vector2(1, 1));

        // Inner corners use the same normalized-to-local mapping as the outer ones; e.g. rates 0.1
        // and 0.2 put the inner bottom-left corner at 10% of the width and 20% of the height.
        Vector2 vector4 = InitPoint(new Vector2(this.poisonRateX, this.poisonRateY));
        Vector2 vector5 = InitPoint(new Vector2(1 - this.poisonRateX, this.poisonRateY));
        Vector2 vector6 = InitPoint(new Vector2(this.poisonRateX, 1 - this.poisonRateY));
        Vector2 vector7 = InitPoint(new Vector2(1 - this.poisonRateX, 1 - this.poisonRateY));

        vh.Clear();

        UIVertex vert = UIVertex.simpleVert;

        vert.position = vector0;
        vert.color = color;
        vh.AddVert(vert);

        vert.position = vector1;
        vert.color = color;
        vh.AddVert(vert);

        vert.position = vector2;
        vert.color = color;
        vh.AddVert(vert);

        vert.position = vector3;
        vert.color = color;
        vh.AddVert(vert);

        vert.position = vector4;
        vert.color = color;
        vh.AddVert(vert);

        vert.position = vector5;
        vert.color = color;
        vh.AddVert(vert);

        vert.position = vector6;
        vert.color = color;
        vh.AddVert(vert);

        vert.position = vector7;
        vert.color = color;
        vh.AddVert(vert);

        // Eight triangles, two per side, fill the band between outer vertices 0–3 and inner
        // vertices 4–7, in the order bottom, right, top, left, and leave the inner rectangle
        // empty.
        vh.AddTriangle(0, 1, 4);
        vh.AddTriangle(1, 4, 5);
        vh.AddTriangle(1, 3, 5);
        vh.AddTriangle(3, 5, 7);
        vh.AddTriangle(2, 3, 7);
        vh.AddTriangle(2, 6, 7);
        vh.AddTriangle(0, 2, 6);
        vh.AddTriangle(0, 4, 6);
    }
}
