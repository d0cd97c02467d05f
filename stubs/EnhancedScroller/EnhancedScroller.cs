// Stand-in for echo17's EnhancedScroller (a recycling list over a ScrollRect): it asks its delegate
// for the cells and their sizes, lays them out top to bottom in the ScrollRect's content, and keeps
// cell views only for the cells in view, recycling the others.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace EnhancedUI.EnhancedScroller
{
    public class EnhancedScroller : MonoBehaviour, IBeginDragHandler, IEndDragHandler
    {
        public IEnhancedScrollerDelegate Delegate { get; set; }

        private ScrollRect _scrollRect;
        // A scroller part that has not woken yet (an inactive prefab part) finds its ScrollRect on first use.
        public ScrollRect ScrollRect { get { if (_scrollRect == null) Awake(); return _scrollRect; } }

        public bool IsDragging { get; private set; }

        // How far the content can scroll: its size beyond the view.
        public float ScrollSize => Mathf.Max(0f, _contentSize - ViewSize);

        private float ViewSize => (ScrollRect.viewport != null ? ScrollRect.viewport : (RectTransform)ScrollRect.transform).rect.height;

        private readonly List<float> _offsets = new List<float>();
        private readonly List<float> _sizes = new List<float>();
        private float _contentSize;
        private float _scrollPosition;
        private readonly List<EnhancedScrollerCellView> _activeCellViews = new List<EnhancedScrollerCellView>();
        private readonly List<EnhancedScrollerCellView> _recycledCellViews = new List<EnhancedScrollerCellView>();

        void Awake()
        {
            if (_scrollRect != null) return;
            _scrollRect = GetComponent<ScrollRect>();
            _scrollRect.onValueChanged.AddListener(OnScrolled);
        }

        public void OnBeginDrag(PointerEventData data) => IsDragging = true;

        public void OnEndDrag(PointerEventData data) => IsDragging = false;

        /// <summary>
        /// Asks the delegate again for the cells and their sizes and rebuilds the view at
        /// scrollPositionFactor (0 top, 1 bottom).
        /// </summary>
        public void ReloadData(float scrollPositionFactor = 0)
        {
            foreach (var cellView in _activeCellViews) Recycle(cellView);
            _activeCellViews.Clear();
            _offsets.Clear();
            _sizes.Clear();
            _contentSize = 0;

            int count = Delegate != null ? Delegate.GetNumberOfCells(this) : 0;
            for (int i = 0; i < count; i++)
            {
                float size = Delegate.GetCellViewSize(this, i);
                _offsets.Add(_contentSize);
                _sizes.Add(size);
                _contentSize += size;
            }

            RectTransform content = ScrollRect.content;
            content.sizeDelta = new Vector2(content.sizeDelta.x, _contentSize);

            SetScrollPositionImmediately(scrollPositionFactor * ScrollSize);
        }

        public void SetScrollPositionImmediately(float scrollPosition)
        {
            _scrollPosition = Mathf.Clamp(scrollPosition, 0f, ScrollSize);
            ScrollRect.verticalNormalizedPosition = ScrollSize > 0 ? 1f - _scrollPosition / ScrollSize : 1f;
            RefreshVisibleCells();
        }

        /// <summary>
        /// A recycled view made from the same prefab (same cellIdentifier), or a new copy of it.
        /// </summary>
        public EnhancedScrollerCellView GetCellView(EnhancedScrollerCellView cellPrefab)
        {
            EnhancedScrollerCellView cellView = _recycledCellViews.Find(c => c.cellIdentifier == cellPrefab.cellIdentifier);
            if (cellView != null)
            {
                _recycledCellViews.Remove(cellView);
            }
            else
            {
                cellView = Instantiate(cellPrefab, ScrollRect.content);
                cellView.cellIdentifier = cellPrefab.cellIdentifier;
            }
            cellView.gameObject.SetActive(true);
            return cellView;
        }

        public EnhancedScrollerCellView GetCellViewAtDataIndex(int dataIndex)
        {
            return _activeCellViews.Find(c => c.dataIndex == dataIndex);
        }

        private void OnScrolled(Vector2 normalizedPosition)
        {
            _scrollPosition = (1f - normalizedPosition.y) * ScrollSize;
            RefreshVisibleCells();
        }

        private void RefreshVisibleCells()
        {
            // A view that has no size yet (no layout has run) shows every cell.
            float viewSize = ViewSize;
            float top = _scrollPosition, bottom = viewSize > 0 ? _scrollPosition + viewSize : float.MaxValue;

            for (int i = _activeCellViews.Count - 1; i >= 0; i--)
            {
                EnhancedScrollerCellView cellView = _activeCellViews[i];
                if (cellView.dataIndex >= _offsets.Count || !InView(cellView.dataIndex, top, bottom))
                {
                    Recycle(cellView);
                    _activeCellViews.RemoveAt(i);
                }
            }

            for (int i = 0; i < _offsets.Count; i++)
            {
                if (!InView(i, top, bottom) || GetCellViewAtDataIndex(i) != null) continue;

                EnhancedScrollerCellView cellView = Delegate.GetCellView(this, i, i);
                cellView.dataIndex = i;
                cellView.cellIndex = i;
                cellView.active = true;
                RectTransform rt = cellView.transform as RectTransform;
                if (rt != null)
                {
                    rt.anchoredPosition = new Vector2(rt.anchoredPosition.x, -_offsets[i]);
                    rt.sizeDelta = new Vector2(rt.sizeDelta.x, _sizes[i]);
                }
                _activeCellViews.Add(cellView);
            }

            // Sibling order follows the data order.
            _activeCellViews.Sort((a, b) => a.dataIndex.CompareTo(b.dataIndex));
            for (int i = 0; i < _activeCellViews.Count; i++) _activeCellViews[i].transform.SetSiblingIndex(i);
        }

        private bool InView(int dataIndex, float top, float bottom)
        {
            return _offsets[dataIndex] + _sizes[dataIndex] > top && _offsets[dataIndex] < bottom;
        }

        private void Recycle(EnhancedScrollerCellView cellView)
        {
            cellView.active = false;
            cellView.gameObject.SetActive(false);
            _recycledCellViews.Add(cellView);
        }
    }
}
