/*
 * Shows the stages the player has reached as a paged list, newest first, with PAGE_NUM rows per
 * page. Refresh rebuilds the grid for one page and recomputes _pageCount, which the left and right
 * handlers then use to clamp _curPage. PreInit must run before paging, because _pageCount stays 0
 * until Refresh has run and paging is ignored while it is 0.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Game
{
    public class UIPlayListPanel : MonoBehaviour
    {
        public const int PAGE_NUM = 10;

        public GridLayoutGroup Grid;
        public GameObject RowPrefab;

        public TextMeshProUGUI TPage;

        protected int _curPage = 0;
        protected int _pageCount = 0;

        public void Activate()
        {
            gameObject.SetActive(true);
        }

        public void OnClose()
        {
            gameObject.SetActive(false);
        }

        // refresh the whole grid with this page
        public void Refresh(int pageIndex)
        {
            PlayerData player = GameManager.Instance.PlayerData;

            // get page number
            int totalStage = GameManager.Instance.PlayerData.Player.CurStage - 1 + 1; // clear stage 0, can play infinite                        
            // This is the highest stage index on the page. The rows count down from here.
            int start = totalStage - pageIndex * PAGE_NUM - 1;

            int num = PAGE_NUM;
            // Only the last, partial page gets fewer rows. Example: CurStage 23 gives totalStage
            // 23. Page 0 shows indexes 22 down to 13. Page 2 has 30 > 23, so num is 3 and start is
            // 2, showing 2, 1, 0.
            if ((pageIndex + 1) * PAGE_NUM > totalStage)
            {
                num = totalStage % PAGE_NUM;
            }

            // The page count rounds up, so 23 stages give 2 + 1 = 3 pages and 20 stages give 2
            // pages.
            _pageCount = totalStage / PAGE_NUM;
            if (totalStage % PAGE_NUM > 0 && totalStage > 0)
                _pageCount++;

            if(_pageCount == 0)
            {
                TPage.text = "0/0";    
            }
            else
            {
                TPage.text = (pageIndex+1) +  "/" + _pageCount;
            }

            // destroy the cur rows
            foreach (Transform row in Grid.transform)
            {
                // Old rows are removed before new ones are built, so pages never stack up.
                GameObject.Destroy(row.gameObject);
            }

            for (int i = 0; i < num; i++)
            {
                int index = start - i;
                LevelData.LevelItem level = GameManager.Instance.GetStage(index);

                GameObject newObj = GameObject.Instantiate(RowPrefab.gameObject, Vector3.zero, Quaternion.identity);
                // Each row is parented to the grid and its local position and scale are reset, so
                // the layout group places it.
                newObj.transform.SetParent(Grid.transform);
                newObj.gameObject.SetActive(true);
                newObj.transform.localPosition = Vector3.zero;
                newObj.transform.localScale = Vector3.one;

                UIPlayListRow row = newObj.GetComponent<UIPlayListRow>();
                row.Activate(level, index);
            }

            // rebuild
            RowPrefab.gameObject.SetActive(false);
            Grid.SetLayoutVertical();
        }

        public void PreInit()
        {
            _curPage = 0;

            Refresh(_curPage);
        }

        public void OnPageLeft()
        {
            if (_pageCount == 0)
                return;

            _curPage--;

            // Paging is clamped at both ends, so pressing past the first or last page just
            // refreshes the same page.
            if (_curPage < 0)
                _curPage = 0;

            Refresh(_curPage);
        }

        public void OnPageRight()
        {
            if (_pageCount == 0)
                return;

            _curPage++;

            if (_curPage > _pageCount - 1)
                _curPage = _pageCount - 1;

            Refresh(_curPage);
        }
    }
}
