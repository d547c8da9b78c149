using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[AddComponentMenu("Layout/Auto Grid Layout Group", 152)]
[ExecuteInEditMode]
public class AutoGridLayout : GridLayoutGroup
{
    // What are we in control of? Columns or Rows
    [SerializeField]
    bool m_IsColumn = false;

    // If we are in control of the columns, give me a number. If in control of Rows, give me a number
    [SerializeField]
    int m_Column = 1;

    // If we are in control of the columns, give me a number. If in control of Rows, give me a number
    [SerializeField]
    int m_Row = 1;

    /// <summary>
    /// Calculate Layout
    /// </summary>
    public override void CalculateLayoutInputHorizontal()
    {
        base.CalculateLayoutInputHorizontal();

        float columnCount = -1;
        float rowCount = -1;

        // One axis is fixed from settings; the other is the child count divided by it, rounded up.
        // Seven children in 3 columns give 3 rows.
        if (m_IsColumn)
        {
            columnCount = m_Column;
            // Zero or negative settings are treated as 1.
            if (columnCount <= 0)
            {
                columnCount = 1;
            }

            rowCount = Mathf.CeilToInt(transform.childCount / columnCount);
        }
        else
        {
            rowCount = m_Row;
            if (rowCount <= 0)
            {
                rowCount = 1;
            }

            columnCount = Mathf.CeilToInt(transform.childCount / rowCount);
        }

        // Space left after spacing and padding is split evenly between cells.
        float cellSizeHeight = (rectTransform.rect.height - (rowCount - 1) * spacing.y - (padding.top + padding.bottom)); 
        float cellSizeWidth = (rectTransform.rect.width - (columnCount - 1) * spacing.x - (padding.right + padding.left));
        Vector2 newCellSize = new Vector2(cellSizeWidth / columnCount, cellSizeHeight / rowCount);
        cellSize = newCellSize;
    }
}
