/*
 * Draws a grid of LineRenderer lines covering the main camera's view whenever the settings panel
 * opens, the grid size changes or the grid toggle is turned on. It removes the lines when the
 * panel closes or the toggle is off. Grid sizes and the enabled flag come from ConfigSaveData.
 * Each redraw first destroys the previous lines, which it recognises as children named GridLine.
 */
using UnityEngine;
using System;

using DG.Tweening;

public class GridDrawer : MonoBehaviour
{
    [SerializeField] private float gridSizeW = 1f;
    [SerializeField] private float gridSizeH = 1f;
    [SerializeField] private Color gridColor = Color.red;
    [SerializeField] private float lineWidth = 0.01f;
    void OnEnable() {
	SettingsPanel.OnGridSizeChangedEvent += DrawGrid;

	SettingsPanel.OnOpenSettingspanelEvent += DrawGrid;
	SettingsPanel.OnCloseSettingspanelEvent += ClearOldGridLines;

	SettingsPanel.OnGridToggleChangeEvent += SetGrid;
    }
    void OnDisable() {
	SettingsPanel.OnGridSizeChangedEvent -= DrawGrid;

	SettingsPanel.OnOpenSettingspanelEvent -= DrawGrid;
	SettingsPanel.OnCloseSettingspanelEvent -= ClearOldGridLines;

	SettingsPanel.OnGridToggleChangeEvent -= SetGrid;
    }

    public void DrawWorldGrid(float gridSizeW, float gridSizeH)
    {
        Camera cam = Camera.main;
        if (cam == null)
        {
            Debug.LogError("GridDrawer: Nav atrasta galvenā kamera ar tagu MainCamera!");
            return;
        }

        if (!cam.orthographic)
        {
            Debug.LogWarning("GridDrawer: Šī metode paredzēta ortogrāfiskai kamerai!");
        }

        // orthographicSize is half the view height. For example, size 5, aspect 16:9 and grid 1
        // give a half width of 8.89, 18 columns and 19 vertical lines from x = -8.89 to 9.11
        // around a camera at 0, plus 11 horizontal lines.
        float camHeight = cam.orthographicSize;
        float camWidth = camHeight * cam.aspect;

        int horCount = Mathf.CeilToInt((camWidth * 2f) / gridSizeW);
        int verCount = Mathf.CeilToInt((camHeight * 2f) / gridSizeH);

        Vector3 camPos = cam.transform.position;
        float left = camPos.x - camWidth;
        float right = camPos.x + camWidth;
        float bottom = camPos.y - camHeight;
        float top = camPos.y + camHeight;

        ClearOldGridLines();

        // The <= draws one more line than there are cells, closing the last cell; that line can
        // fall past the right edge.
        for (int i = 0; i <= horCount; i++)
        {
            float x = left + i * gridSizeW;
            CreateLine(new Vector3(x, bottom, 0f), new Vector3(x, top, 0f));
        }

        for (int j = 0; j <= verCount; j++)
        {
            // Horizontal lines are laid out from the top edge downward.
            float y = top - j * gridSizeH;
            CreateLine(new Vector3(left, y, 0f), new Vector3(right, y, 0f));
        }
    }

    public void ClearOldGridLines()
    {
        // Iterates backwards because DestroyImmediate removes the child at once and shifts the
        // indices after it.
        for (int i = transform.childCount - 1; i >= 0; i--)
        {
            GameObject child = transform.GetChild(i).gameObject;
            // Only children created by CreateLine carry this name; other children are left alone.
            if (child.name.StartsWith("GridLine"))
            {
                DestroyImmediate(child.GetComponent<LineRenderer>().material); // the line's own material
                DestroyImmediate(child);
            }
        }
    }

    private void CreateLine(Vector3 start, Vector3 end)
    {
        GameObject lineObj = new GameObject("GridLine");
        // Parented to this object so ClearOldGridLines finds it among the children.
        lineObj.transform.SetParent(this.transform, false);
        LineRenderer lr = lineObj.AddComponent<LineRenderer>();
        

        lr.positionCount = 2;
        lr.SetPosition(0, start);
        lr.SetPosition(1, end);

        lr.startWidth = lineWidth;
        lr.endWidth = lineWidth;

        // Each line gets its own material instance, destroyed with the line on the next redraw.
        lr.material = new Material(Shader.Find("Sprites/Default"));
        lr.startColor = gridColor;
        lr.endColor = gridColor;


        // Endpoints are world coordinates, so the parent's transform does not shift the lines.
        lr.useWorldSpace = true;
        // A high sorting order draws the lines above sprites with lower orders.
        lr.sortingOrder = 1000;
    }
    void DrawGrid() {
	// Returns without clearing, so lines already shown stay when grids are disabled; SetGrid is
	// the handler that clears them.
	if (ConfigSaveData.Instance.gridsEnabled == false) {
	    return;
	}
	DrawWorldGrid(ConfigSaveData.Instance.horGridSize,ConfigSaveData.Instance.verGridSize);
    }
    void SetGrid() {
	if (ConfigSaveData.Instance.gridsEnabled) {
	    DrawWorldGrid(ConfigSaveData.Instance.horGridSize,ConfigSaveData.Instance.verGridSize);
	} else {
	    ClearOldGridLines();
	}
    }
}
