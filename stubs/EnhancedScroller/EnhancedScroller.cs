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
        private IEnhancedScrollerDelegate scrollerDelegate;
        private bool reloadData;
        // A new delegate reloads the cells at the next Update, as the asset's scroller does.
        public IEnhancedScrollerDelegate Delegate { get { return scrollerDelegate; } set { scrollerDelegate = value; reloadData = true; } }

        private ScrollRect scrollRect;
        // A scroller part that has not woken yet (an inactive prefab part) finds its ScrollRect on first use.
        public ScrollRect ScrollRect { get { if (scrollRect == null) Awake(); return scrollRect; } }

        public bool IsDragging { get; private set; }

        // How far the content can scroll: its size beyond the view.
        public float ScrollSize => Mathf.Max(0f, contentSize - ViewSize);

        private float ViewSize => (ScrollRect.viewport != null ? ScrollRect.viewport : (RectTransform)ScrollRect.transform).rect.height;

        private readonly List<float> offsets = new List<float>();
        private readonly List<float> sizes = new List<float>();
        private float contentSize;
        private float scrollPosition;
        private readonly List<EnhancedScrollerCellView> activeCellViews = new List<EnhancedScrollerCellView>();
        private readonly List<EnhancedScrollerCellView> recycledCellViews = new List<EnhancedScrollerCellView>();

        void Awake()
        {
            if (scrollRect != null) return;
            scrollRect = GetComponent<ScrollRect>();
            scrollRect.onValueChanged.AddListener(OnScrolled);
        }

        void Update()
        {
            if (reloadData) ReloadData();
        }

        public void OnBeginDrag(PointerEventData data) => IsDragging = true;

        public void OnEndDrag(PointerEventData data) => IsDragging = false;

        /// <summary>
        /// Asks the delegate again for the cells and their sizes and rebuilds the view at
        /// scrollPositionFactor (0 top, 1 bottom).
        /// </summary>
        public void ReloadData(float scrollPositionFactor = 0)
        {
            reloadData = false;
            foreach (var cellView in activeCellViews) Recycle(cellView);
            activeCellViews.Clear();
            offsets.Clear();
            sizes.Clear();
            contentSize = 0;

            int count = Delegate != null ? Delegate.GetNumberOfCells(this) : 0;
            for (int i = 0; i < count; i++)
            {
                float size = Delegate.GetCellViewSize(this, i);
                offsets.Add(contentSize);
                sizes.Add(size);
                contentSize += size;
            }

            RectTransform content = ScrollRect.content;
            content.sizeDelta = new Vector2(content.sizeDelta.x, contentSize);

            SetScrollPositionImmediately(scrollPositionFactor * ScrollSize);
        }

        public void SetScrollPositionImmediately(float scrollPosition)
        {
            this.scrollPosition = Mathf.Clamp(scrollPosition, 0f, ScrollSize);
            ScrollRect.verticalNormalizedPosition = ScrollSize > 0 ? 1f - this.scrollPosition / ScrollSize : 1f;
            RefreshVisibleCells();
        }

        /// <summary>
        /// A recycled view made from the same prefab (same cellIdentifier), or a new copy of it.
        /// </summary>
        public EnhancedScrollerCellView GetCellView(EnhancedScrollerCellView cellPrefab)
        {
            EnhancedScrollerCellView cellView = recycledCellViews.Find(c => c.cellIdentifier == cellPrefab.cellIdentifier);
            if (cellView != null)
            {
                recycledCellViews.Remove(cellView);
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
            return activeCellViews.Find(c => c.dataIndex == dataIndex);
        }

        private void OnScrolled(Vector2 normalizedPosition)
        {
            scrollPosition = (1f - normalizedPosition.y) * ScrollSize;
            RefreshVisibleCells();
        }

        private void RefreshVisibleCells()
        {
            // A view that has no size yet (no layout has run) shows every cell.
            float viewSize = ViewSize;
            float top = scrollPosition, bottom = viewSize > 0 ? scrollPosition + viewSize : float.MaxValue;

            for (int i = activeCellViews.Count - 1; i >= 0; i--)
            {
                EnhancedScrollerCellView cellView = activeCellViews[i];
                if (cellView.dataIndex >= offsets.Count || !InView(cellView.dataIndex, top, bottom))
                {
                    Recycle(cellView);
                    activeCellViews.RemoveAt(i);
                }
            }

            for (int i = 0; i < offsets.Count; i++)
            {
                if (!InView(i, top, bottom) || GetCellViewAtDataIndex(i) != null) continue;

                EnhancedScrollerCellView cellView = Delegate.GetCellView(this, i, i);
                cellView.dataIndex = i;
                cellView.cellIndex = i;
                cellView.active = true;
                RectTransform rt = cellView.transform as RectTransform;
                if (rt != null)
                {
                    rt.anchoredPosition = new Vector2(rt.anchoredPosition.x, -offsets[i]);
                    rt.sizeDelta = new Vector2(rt.sizeDelta.x, sizes[i]);
                }
                activeCellViews.Add(cellView);
            }

            // Sibling order follows the data order.
            activeCellViews.Sort((a, b) => a.dataIndex.CompareTo(b.dataIndex));
            for (int i = 0; i < activeCellViews.Count; i++) activeCellViews[i].transform.SetSiblingIndex(i);
        }

        private bool InView(int dataIndex, float top, float bottom)
        {
            return offsets[dataIndex] + sizes[dataIndex] > top && offsets[dataIndex] < bottom;
        }

        private void Recycle(EnhancedScrollerCellView cellView)
        {
            cellView.active = false;
            cellView.gameObject.SetActive(false);
            recycledCellViews.Add(cellView);
        }
    }
}
