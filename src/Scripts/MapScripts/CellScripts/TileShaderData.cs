/*
 * Turns the neighbour offsets of a blocked tile into eight edge flags for a tile shader. GetData
 * looks up the flags for one offset, Merge combines several by keeping the larger value of each
 * flag, and SetToMaterial writes the result into material properties.
 */
using UnityEngine;
using System;
using System.Linq;

public class TileShaderData
{
    // array of positions relative to the tile that has materials to apply
    private static readonly TileShaderData[] Materials =
    {
        new TileShaderData{OffsetX = 1, OffsetY = 1, Top = 1},
        new TileShaderData{OffsetX = -1, OffsetY = -1, Bottom = 1},
        new TileShaderData{OffsetX = 1, OffsetY = -1, Right = 1},
        new TileShaderData{OffsetX = -1, OffsetY = 1, Left = 1},
        new TileShaderData{OffsetX = 1, OffsetY = 0, TopRight = 1},
        new TileShaderData{OffsetX = 0, OffsetY = 1, TopLeft = 1},
        new TileShaderData{OffsetX = 0, OffsetY = -1, BottomRight = 1},
        new TileShaderData{OffsetX = -1, OffsetY = 0, BottomLeft = 1},
        new TileShaderData{OffsetX = 0, OffsetY = 0, TopLeft = 1, BottomRight = 1},
    };

    /// <summary>
    /// Offsets only identify table entries. Merge leaves them unchanged, so a freshly merged object
    /// keeps 0, 0.
    /// </summary>
    public int OffsetX { get; set; }
    public int OffsetY { get; set; }

    public float Top { get; set; }
    public float Bottom { get; set; }
    public float Left { get; set; }
    public float Right { get; set; }
    public float BottomLeft { get; set; }
    public float BottomRight { get; set; }
    public float TopLeft { get; set; }
    public float TopRight { get; set; }

    /// <summary>
    /// Returns null for offsets not in the table, such as (2, 0). An offset of (0, 0) maps to both
    /// TopLeft and BottomRight.
    /// </summary>
    public static TileShaderData GetData(int offsetX, int offsetY)
    {
        return Materials.FirstOrDefault(m => m.OffsetX == offsetX && m.OffsetY == offsetY);
    }

    public void SetToMaterial(Material material)
    {
        // All eight flags are written each time, so any edge not merged in is reset to 0 on the
        // material.
        material.SetFloat("_Top", Top);
        material.SetFloat("_Bottom", Bottom);
        material.SetFloat("_Left", Left);
        material.SetFloat("_Right", Right);
        material.SetFloat("_BottomLeft", BottomLeft);
        material.SetFloat("_BottomRight", BottomRight);
        material.SetFloat("_TopLeft", TopLeft);
        material.SetFloat("_TopRight", TopRight);
    }

    public void Merge(TileShaderData data)
    {
        // For 0/1 flags, taking the maximum acts as a logical OR: merging (1,1) and (1,0) gives
        // Top = 1 and TopRight = 1.
        Top = Math.Max(data.Top, Top);
        Bottom = Math.Max(data.Bottom, Bottom);
        Left = Math.Max(data.Left, Left);
        Right = Math.Max(data.Right, Right);
        BottomLeft = Math.Max(data.BottomLeft, BottomLeft);
        BottomRight = Math.Max(data.BottomRight, BottomRight);
        TopLeft = Math.Max(data.TopLeft, TopLeft);
        TopRight = Math.Max(data.TopRight, TopRight);
    }
}
