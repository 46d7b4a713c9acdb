/*
 * Lays out child rects as a grid of fixed-size cells, like a grid layout group, but with a
 * horizontal start axis it reverses the column order of each row. The layout system first calls
 * the two input methods, which report minimum and preferred sizes from the constraint and the
 * child count. SetLayoutHorizontal then only fixes each child's anchors and size.
 * SetLayoutVertical computes rows, columns and the alignment offset, and places every child on
 * both axes.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[AddComponentMenu("Layout/Grid Layout Group Reverse", 152)]
public class GridLayoutGroupReverse : LayoutGroup
{
    public enum Corner
    {
        UpperLeft = 0,
        UpperRight = 1,
        LowerLeft = 2,
        LowerRight = 3
    }
    public enum Axis
    {
        Horizontal = 0,
        Vertical = 1
    }
    public enum Constraint
    {
        Flexible = 0,
        FixedColumnCount = 1,
        FixedRowCount = 2
    }

    /// <summary>
    /// Backing fields for the properties below, whose setters go through SetProperty, which stores
    /// a changed value and marks the layout dirty.
    /// </summary>
    [SerializeField] protected Corner m_StartCorner = Corner.UpperLeft;
    [SerializeField] protected Axis m_StartAxis = Axis.Horizontal;
    [SerializeField] protected Vector2 m_CellSize = new Vector2(100, 100);
    [SerializeField] protected Vector2 m_Spacing = Vector2.zero;
    [SerializeField] protected Constraint m_Constraint = Constraint.Flexible;
    [SerializeField] protected int m_ConstraintCount = 2;

    protected GridLayoutGroupReverse()
    {
    }

    public Corner startCorner { get { return m_StartCorner; } set { SetProperty(ref m_StartCorner, value); } }
    public Axis startAxis { get { return m_StartAxis; } set { SetProperty(ref m_StartAxis, value); } }
    public Vector2 cellSize { get { return m_CellSize; } set { SetProperty(ref m_CellSize, value); } }
    public Vector2 spacing { get { return m_Spacing; } set { SetProperty(ref m_Spacing, value); } }
    public Constraint constraint { get { return m_Constraint; } set { SetProperty(ref m_Constraint, value); } }
    /// <summary>
    /// Clamped to at least 1, so a value set through this property never makes the divisions by the
    /// constraint count zero or negative.
    /// </summary>
    public int constraintCount { get { return m_ConstraintCount; } set { SetProperty(ref m_ConstraintCount, Mathf.Max(1, value)); } }


    public override void CalculateLayoutInputHorizontal()
    {
        base.CalculateLayoutInputHorizontal();
        
        int minColumns = 0;
        int preferredColumns = 0;
        if (m_Constraint == Constraint.FixedColumnCount)
        {
            minColumns = preferredColumns = m_ConstraintCount;
        }
        else if (m_Constraint == Constraint.FixedRowCount)
        {
            // Subtracting 0.001 keeps exact quotients from rounding up through float error: 6
            // children in 3 rows give ceil(2.0 - 0.001) = 2 columns, and 7 give ceil(2.333 -
            // 0.001) = 3.
            minColumns = preferredColumns = Mathf.CeilToInt(rectChildren.Count / (float)m_ConstraintCount - 0.001f);
        }
        else
        {
            minColumns = 1;
            // Unconstrained, the grid may shrink to one column and prefers a roughly square shape:
            // 10 children prefer ceil(sqrt 10) = 4 columns.
            preferredColumns = Mathf.CeilToInt(Mathf.Sqrt(rectChildren.Count));
        }

        // n cells have n-1 gaps: 3 columns of 100 with spacing 10 and no padding need 110*3 - 10 =
        // 320.
        SetLayoutInputForAxis(
            padding.horizontal + (cellSize.x + spacing.x) * minColumns - spacing.x,
            padding.horizontal + (cellSize.x + spacing.x) * preferredColumns - spacing.x,
            -1, 0);
    }

    public override void CalculateLayoutInputVertical()
    {
        int minRows = 0;
        if (m_Constraint == Constraint.FixedColumnCount)
        {
            minRows = Mathf.CeilToInt(rectChildren.Count / (float)m_ConstraintCount - 0.001f);
        }
        else if (m_Constraint == Constraint.FixedRowCount)
        {
            minRows = m_ConstraintCount;
        }
        else
        {
            float width = rectTransform.rect.size.x;
            // Derives columns from the width already assigned; the extra spacing term covers the
            // missing last gap, and the 0.001 lets an exact fit survive float error: width 320,
            // cell 100 and spacing 10 give floor(330.001 / 110) = 3.
            int cellCountX = Mathf.Max(1, Mathf.FloorToInt((width - padding.horizontal + spacing.x + 0.001f) / (cellSize.x + spacing.x)));
            minRows = Mathf.CeilToInt(rectChildren.Count / (float)cellCountX);
        }

        float minSpace = padding.vertical + (cellSize.y + spacing.y) * minRows - spacing.y;
        SetLayoutInputForAxis(minSpace, minSpace, -1, 1);
    }

    public override void SetLayoutHorizontal()
    {
        SetCellsAlongAxis(0);
    }
    
    public override void SetLayoutVertical()
    {
        SetCellsAlongAxis(1);
    }

    private void SetCellsAlongAxis(int axis)
    {
        // Positions wait for the vertical pass. The tracker marks anchors, position and size as
        // driven by this layout.
        if (axis == 0)
        {
            // Only set the sizes
            for (int i = 0; i < rectChildren.Count; i++)
            {
                RectTransform rect = rectChildren[i];

                m_Tracker.Add(this, rect,
                    DrivenTransformProperties.Anchors |
                    DrivenTransformProperties.AnchoredPosition |
                    DrivenTransformProperties.SizeDelta);

                rect.anchorMin = Vector2.up;
                rect.anchorMax = Vector2.up;
                rect.sizeDelta = cellSize;
            }
            return;
        }

        float width = rectTransform.rect.size.x;
        float height = rectTransform.rect.size.y;

        int cellCountX = 1;
        int cellCountY = 1;
        if (m_Constraint == Constraint.FixedColumnCount)
        {
            cellCountX = m_ConstraintCount;
            cellCountY = Mathf.CeilToInt(rectChildren.Count / (float)cellCountX - 0.001f);
        }
        else if (m_Constraint == Constraint.FixedRowCount)
        {
            cellCountY = m_ConstraintCount;
            cellCountX = Mathf.CeilToInt(rectChildren.Count / (float)cellCountY - 0.001f);
        }
        else
        {
            // A non-positive cell pitch makes the count unlimited, and the clamps below cut it
            // down to the child count.
            if (cellSize.x + spacing.x <= 0)
                cellCountX = int.MaxValue;
            else
                cellCountX = Mathf.Max(1, Mathf.FloorToInt((width - padding.horizontal + spacing.x + 0.001f) / (cellSize.x + spacing.x)));

            if (cellSize.y + spacing.y <= 0)
                cellCountY = int.MaxValue;
            else
                cellCountY = Mathf.Max(1, Mathf.FloorToInt((height - padding.vertical + spacing.y + 0.001f) / (cellSize.y + spacing.y)));
        }
        // UpperLeft gives (0,0), UpperRight (1,0), LowerLeft (0,1) and LowerRight (1,1); a 1
        // mirrors that axis below.
        int cornerX = (int)startCorner % 2;
        int cornerY = (int)startCorner / 2;

        int cellsPerMainAxis, actualCellCountX, actualCellCountY;
        if (startAxis == Axis.Horizontal)
        {
            cellsPerMainAxis = cellCountX;
            // Clamping to the children present means 3 children in room for 5 columns are sized
            // and aligned as a 3-column block.
            actualCellCountX = Mathf.Clamp(cellCountX, 1, rectChildren.Count);
            actualCellCountY = Mathf.Clamp(cellCountY, 1, Mathf.CeilToInt(rectChildren.Count / (float)cellsPerMainAxis));
        }
        else
        {
            cellsPerMainAxis = cellCountY;
            actualCellCountY = Mathf.Clamp(cellCountY, 1, rectChildren.Count);
            actualCellCountX = Mathf.Clamp(cellCountX, 1, Mathf.CeilToInt(rectChildren.Count / (float)cellsPerMainAxis));
        }

        Vector2 requiredSpace = new Vector2(
            actualCellCountX * cellSize.x + (actualCellCountX - 1) * spacing.x,
            actualCellCountY * cellSize.y + (actualCellCountY - 1) * spacing.y
            );
        Vector2 startOffset = new Vector2(
            GetStartOffset(0, requiredSpace.x),
            GetStartOffset(1, requiredSpace.y)
            );

        for (int i = 0; i < rectChildren.Count; i++)
        {
            int positionX;
            int positionY;
            if (startAxis == Axis.Horizontal)
            {
                positionX = i % cellsPerMainAxis;
                
                //Adding reversing to postion
                var missingY = 0;
                // Full rows are mirrored, so index 0 takes the last column. The partial last row
                // is shifted by its missing cells so that it still runs right to left but ends in
                // column 0. With 8 children and 3 per row, indices 0-2 take columns 2, 1, 0; in
                // the last row missingY = 3 - 8 % 3 = 1, so index 6 takes column 1 and index 7
                // takes column 0. When the count divides evenly, no index reaches rowsCount.
                var rowsCount = rectChildren.Count / cellsPerMainAxis;
                if (i / cellsPerMainAxis == rowsCount)
                {
                    missingY = cellsPerMainAxis - rectChildren.Count % cellsPerMainAxis;
                }
                positionX = -missingY + cellsPerMainAxis - positionX - 1;

                positionY = i / cellsPerMainAxis;
            }
            else
            {
                // A vertical start axis fills each column in order, with no reversal.
                positionX = i / cellsPerMainAxis;
                positionY = i % cellsPerMainAxis;
            }

            // A right-hand corner mirrors the columns again, so rows then read left to right and a
            // partial row sits on the right; a lower corner mirrors the rows.
            if (cornerX == 1)
            {
                positionX = actualCellCountX - 1 - positionX;
            }
            if (cornerY == 1)
            {
                positionY = actualCellCountY - 1 - positionY;
            }

            // Offset is the index times the cell pitch: column 2 with cell 100 and spacing 10
            // starts 220 past startOffset.x.
            SetChildAlongAxis(rectChildren[i], 0, startOffset.x + (cellSize[0] + spacing[0]) * positionX, cellSize[0]);
            SetChildAlongAxis(rectChildren[i], 1, startOffset.y + (cellSize[1] + spacing[1]) * positionY, cellSize[1]);
        }
    }
}
