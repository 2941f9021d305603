// Stand-in for the LoopScrollRect asset's base class (UnityEngine.UI.LoopScrollRect), which the vendored copy lacks: headless, so no viewport; the cells for items itemTypeStart..totalCount-1 are made when the list is refilled or refreshed.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Cells come from prefabSource (a pool) and get their item index through dataSource (by default the
    /// ScrollCellIndex message). Refill/refresh asked for while the list is inactive is done when it is enabled.
    /// Nothing scrolls here, so UpdateItems is left to the subclasses and never driven by a view.
    /// </summary>
    public abstract class LoopScrollRect : UIBehaviour
    {
        public LoopScrollPrefabSource prefabSource;
        public int totalCount;
        [NonSerialized] public LoopScrollDataSource dataSource = LoopScrollSendIndexSource.Instance;
        public RectTransform content;

        /// <summary>Index of the item shown by the first cell.</summary>
        [NonSerialized] public int itemTypeStart = 0;
        /// <summary>One past the index of the item shown by the last cell.</summary>
        [NonSerialized] protected int itemTypeEnd = 0;
        protected float threshold = 0;
        protected int directionSign = 0;
        protected GridLayoutGroup m_GridLayout = null;

        [NonSerialized] int pendingRefill = -1;
        [NonSerialized] bool pendingRefresh;

        /// <summary>No layout pass runs here, so items are laid out with no spacing.</summary>
        protected float contentSpacing { get { return 0; } }

        protected abstract float GetSize(RectTransform item);
        protected abstract float GetDimension(Vector2 vector);
        protected abstract Vector2 GetVector(float value);
        protected abstract bool UpdateItems(Bounds viewBounds, Bounds contentBounds);

        protected override void Awake()
        {
            base.Awake();
            if (content != null) m_GridLayout = content.GetComponent<GridLayoutGroup>();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (pendingRefill >= 0) RefillCells(pendingRefill);
            else if (pendingRefresh) RefreshCells();
        }

        bool Live { get { return isActiveAndEnabled && content != null; } }

        /// <summary>Drops every cell and makes new ones from item offset on.</summary>
        public void RefillCells(int offset = 0)
        {
            if (!Live) { pendingRefill = offset; return; }
            pendingRefill = -1; pendingRefresh = false;
            while (content.childCount > 0) ReturnCell(content.GetChild(content.childCount - 1));
            itemTypeStart = itemTypeEnd = Mathf.Clamp(offset, 0, Mathf.Max(totalCount, 0));
            Fill();
        }

        /// <summary>Gives the cells their items again (after totalCount or the data changed), dropping or adding cells to match.</summary>
        public void RefreshCells()
        {
            if (!Live) { if (pendingRefill < 0) pendingRefresh = true; return; }
            pendingRefresh = false;
            if (itemTypeStart >= totalCount) itemTypeStart = 0;
            itemTypeEnd = itemTypeStart;
            for (int i = 0; i < content.childCount; )
            {
                if (itemTypeEnd < totalCount) { dataSource.ProvideData(content.GetChild(i), itemTypeEnd); itemTypeEnd++; i++; }
                else ReturnCell(content.GetChild(i));
            }
            Fill();
        }

        void Fill()
        {
            while (itemTypeEnd < totalCount)
            {
                if (AddCell(itemTypeEnd) == null) return;
                itemTypeEnd++;
            }
        }

        RectTransform AddCell(int idx)
        {
            GameObject go = prefabSource != null ? prefabSource.GetObject() : null;
            if (go == null) { Debug.LogError("[LoopScrollRect] no cell object for " + name); return null; }
            go.transform.SetParent(content, false);
            go.SetActive(true);
            dataSource.ProvideData(go.transform, idx);
            return go.transform as RectTransform;
        }

        void ReturnCell(Transform cell)
        {
            SG.ResourceManager.Instance.ReturnObjectToPool(cell.gameObject);
        }

        float SizeOf(RectTransform item) { return item == null ? 0 : GetSize(item); }

        /// <summary>Shows the item before the first one; the cells are given their items again in order.</summary>
        protected float NewItemAtStart()
        {
            if (itemTypeStart <= 0) return 0;
            RectTransform cell = AddCell(itemTypeEnd);
            if (cell == null) return 0;
            itemTypeStart--;
            for (int i = 0; i < content.childCount; i++) dataSource.ProvideData(content.GetChild(i), itemTypeStart + i);
            float size = SizeOf(cell);
            threshold = Mathf.Max(threshold, size * 1.5f);
            return size;
        }

        protected float NewItemAtEnd()
        {
            if (itemTypeEnd >= totalCount) return 0;
            RectTransform cell = AddCell(itemTypeEnd);
            if (cell == null) return 0;
            itemTypeEnd++;
            float size = SizeOf(cell);
            threshold = Mathf.Max(threshold, size * 1.5f);
            return size;
        }

        protected float DeleteItemAtStart()
        {
            if (content.childCount <= 1) return 0;
            Transform cell = content.GetChild(0);
            float size = SizeOf(cell as RectTransform);
            ReturnCell(cell);
            itemTypeStart++;
            return size;
        }

        protected float DeleteItemAtEnd()
        {
            if (content.childCount <= 1) return 0;
            Transform cell = content.GetChild(content.childCount - 1);
            float size = SizeOf(cell as RectTransform);
            ReturnCell(cell);
            itemTypeEnd--;
            return size;
        }
    }
}
