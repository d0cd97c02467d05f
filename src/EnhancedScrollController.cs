/*
 * Acts as the delegate that supplies an EnhancedScroller with a list of IScrollData rows, their
 * sizes and their cell views. Callers hand over the list with SetDataList and then call UpdateView
 * to reload it. The scroll position is kept as a normalized value taken from the ScrollRect and
 * reapplied after each reload. Non-forced reloads and scroll saving are throttled by frame count.
 */
using System;
using System.Collections.Generic;
using Vagrus.Data;

using UnityEngine;
using UnityEngine.UI;
using TMPro;
using EnhancedUI.EnhancedScroller;

public class EnhancedScrollController : MonoBehaviour, IEnhancedScrollerDelegate
{
    [SerializeField] private ScrollCellView cellViewPrefab;
    [SerializeField] public EnhancedScroller scroller;
    private List<IScrollData> data;
    private float cellSize;
    private float scrollPos;
    /// <summary>
    /// Frame of the last non-forced reload, which CanUpdate compares against.
    /// </summary>
    private int lastUpdate;
    /// <summary>
    /// Frame in which Start ran; an UpdateView call on the very next frame also resets the scroll
    /// to the top.
    /// </summary>
    private int startFrame;
    void Start()
    {
        // The scroller pulls counts, sizes and views from this object, so it must be registered
        // before any ReloadData call.
        scroller.Delegate = this;
        scroller.ScrollRect.onValueChanged.AddListener(SaveScrollPos);
        scrollPos = 0f;
        startFrame = Time.frameCount;
    }
    public void SetDataList(List<IScrollData> dataList)
    {
        data = dataList;
    }
    public void SetScrollPosition(float normalizedValue)
    {
        scroller.SetScrollPositionImmediately(scroller.ScrollSize * normalizedValue);
        scrollPos = normalizedValue;
    }
    public void UpdateView(bool forceUpdate = false)
    {
        if (forceUpdate || CanUpdate())
        {
            scroller.ReloadData(0f);
            scroller.SetScrollPositionImmediately(scroller.ScrollSize * scrollPos);
            // A forced reload does not record its frame, so it never blocks a following normal
            // reload or SaveScrollPos.
            if (!forceUpdate) lastUpdate = Time.frameCount;
        }
        if (Time.frameCount == startFrame + 1) SetScrollPosition(0f);
    }
    public void ClearView()
    {
        // data is the same list object passed to SetDataList, so this also empties the caller's
        // list.
        data.Clear();
        scroller.ReloadData(0f);
    }
    private bool CanUpdate()
    {
        // With lastUpdate 100, frames 100 and 101 return false and frame 102 returns true, so
        // scroll events raised by a reload are not saved as the user's position.
        return Time.frameCount > lastUpdate + 1;
    }
    private void SaveScrollPos(Vector2 pos)
    {
        // The ScrollRect's y is 1 at the top, so 1 - y gives 0 at the top, matching the ScrollSize
        // * scrollPos used when restoring.
        if (CanUpdate()) scrollPos = 1 - pos.y;
    }
    public void SetCellSize(float cellSize)
    {
        this.cellSize = cellSize;
    }
    #region EnhancedScroller Handlers
    public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
    {
        // A RowSize of 0 or less falls back to the shared size from SetCellSize.
        return data[dataIndex].RowSize > 0 ? data[dataIndex].RowSize : cellSize;
    }
    public int GetNumberOfCells(EnhancedScroller scroller)
    {
        return data.Count;
    }
    public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
    {
        // The cast assumes the prefab's view is a ScrollCellView; the view's instance ID is passed
        // as its identifier.
        ScrollCellView cellView = scroller.GetCellView(cellViewPrefab) as ScrollCellView;
        cellView.SetData(data[dataIndex], dataIndex, cellIndex, cellView.gameObject.GetInstanceID().ToString());
        return cellView;
    }
    #endregion
}
