using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AttackHeatMap : Graphic
{
    private static readonly Color32 Color1 = Color.blue, Color2 = Color.cyan, Color3 = Color.green, Color4 = Color.yellow, Color5 = Color.red;

    private readonly UIVertex[] tempVerts = new UIVertex[4];
    private List<int> rawValues = new List<int>();

    public void SetRawValues(List<int> values)
    {
        rawValues = values;
        SetVerticesDirty();
    }

    protected override void OnPopulateMesh(VertexHelper vh)
    {
        float xMin = -rectTransform.pivot.x * rectTransform.rect.width;
        float xMax = (1 - rectTransform.pivot.x) * rectTransform.rect.width;
        float yMin = -rectTransform.pivot.y * rectTransform.rect.height;
        float yMax = (1 - rectTransform.pivot.y) * rectTransform.rect.height;

        // On the x axis, there is no integer between xMin and xMax. 
        // We distribute our values on the [xMin..xMax] segment.
        // Length of a sub-segment is (xMax - xMin) / rawValues.Count.
        float idle = (xMax - xMin) / rawValues.Count;

        // Searching for global range.
        int min = int.MaxValue, max = int.MinValue;
        foreach (int point in rawValues)
        {
            if (point < min)
                min = point;
            if (point > max)
                max = point;
        }

        vh.Clear();

        for (int i = 0; i < rawValues.Count; ++i)
        {
            // Coordinates on OX axis of vertices. +1 would be next segment.
            float left = xMin + i * idle;
            float right = left + idle;

            // Calculating color depending on value.
            int point = rawValues[i];
            float pointScaledValue = (float) (point - min) / (max - min);
            Color32 color;
            // Between blue and cyan.
            if (pointScaledValue < 0.25f)
                color = Color32.Lerp(Color1, Color2, pointScaledValue * 4);
            // Between cyan and green.
            else if (pointScaledValue < 0.50f)
                color = Color32.Lerp(Color2, Color3, (pointScaledValue - 0.25f) * 4);
            // Between green and yellow.
            else if (pointScaledValue < 0.75f)
                color = Color32.Lerp(Color3, Color4, (pointScaledValue - 0.50f) * 4);
            // Between yellow and red.
            else
                color = Color32.Lerp(Color4, Color5, (pointScaledValue - 0.75f) * 4);

            // Adding a block of 4 vertices with the same color.
            var vertex = UIVertex.simpleVert;
            vertex.position = new Vector3(left, yMin);
            vertex.color = color;
            tempVerts[0] = vertex;

            vertex = UIVertex.simpleVert;
            vertex.position = new Vector3(left, yMax);
            vertex.color = color;
            tempVerts[1] = vertex;

            vertex = UIVertex.simpleVert;
            vertex.position = new Vector3(right, yMax);
            vertex.color = color;
            tempVerts[2] = vertex;

            vertex = UIVertex.simpleVert;
            vertex.position = new Vector3(right, yMin);
            vertex.color = color;
            tempVerts[3] = vertex;

            vh.AddUIVertexQuad(tempVerts);
        }
    }
}
