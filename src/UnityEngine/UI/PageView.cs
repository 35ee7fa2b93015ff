using DG.Tweening;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Horizontal paged scroll view. The children of content are the pages, one pageWidth apart;
    /// content slides so the current page is in view. A swipe past swipeDistance turns one page,
    /// anything shorter snaps back. When a page comes into view, the IPage components on it are
    /// told its index. Tools forward their drags here, so an end without a begin (a tap) is ignored.
    /// </summary>
    public class PageView : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public RectTransform content;
        /// <summary>
        /// Page spacing in pixels; 0 means the view's own width.
        /// </summary>
        public float pageWidth;
        public float swipeDistance = 50f;
        public float tweenTime = 0.3f;

        private int m_currentPage;
        private bool m_dragging;
        private float m_dragStartX;

        public int currentPage
        {
            get { return m_currentPage; }
        }

        public int pageCount
        {
            get { return content != null ? content.childCount : 0; }
        }

        void Start()
        {
            GotoPage(m_currentPage, false);
        }

        public void GotoPage(int page, bool animated)
        {
            m_dragging = false;
            if (page > pageCount - 1)
                page = pageCount - 1;
            if (page < 0)
                page = 0;
            bool changed = page != m_currentPage;
            m_currentPage = page;

            if (content != null)
            {
                content.DOKill();
                float x = -page * PageWidth();
                if (animated)
                    content.DOAnchorPosX(x, tweenTime);
                else
                    content.anchoredPosition = new Vector2(x, content.anchoredPosition.y);
            }
            if (changed || !animated)
                ShowPage(page);
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            if (content == null || eventData == null)
                return;
            content.DOKill();
            m_dragging = true;
            m_dragStartX = content.anchoredPosition.x;
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (!m_dragging || eventData == null)
                return;
            float dx = eventData.position.x - eventData.pressPosition.x;
            content.anchoredPosition = new Vector2(m_dragStartX + dx, content.anchoredPosition.y);
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (!m_dragging)
                return;
            int page = m_currentPage;
            if (eventData != null)
            {
                float dx = eventData.position.x - eventData.pressPosition.x;
                if (dx <= -swipeDistance)
                    page++;
                else if (dx >= swipeDistance)
                    page--;
            }
            GotoPage(page, true);
        }

        private float PageWidth()
        {
            if (pageWidth > 0)
                return pageWidth;
            var rt = transform as RectTransform;
            if (rt != null && rt.sizeDelta.x > 0)
                return rt.sizeDelta.x;
            return Screen.width;
        }

        private void ShowPage(int page)
        {
            if (content == null || page < 0 || page >= content.childCount)
                return;
            foreach (var p in content.GetChild(page).GetComponentsInChildren<IPage>(true))
                p.ShowPage(page);
        }
    }
}
