/*
 * Shows the current player's artifacts in a grid and sells new ones: a rare artifact for 100 gems,
 * a normal one for 1500 experience. Each purchase checks the item cap, asks for confirmation, and
 * then, inside the confirm callback, checks the currency, picks an unowned item id at random, adds
 * the item, deducts the price, saves, and rebuilds the grid and buy buttons. RefreshItem clones
 * Prefab into Grid once per owned item and links each UIArtifactsRow back to this panel, so a row
 * can call RefreshItemButtons after an upgrade.
 */
using UnityEngine;
using TMPro;
using System;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using UnityEngine.Analytics;
using UnityEngine.UI;

namespace Game
{
    public class UIArtifactsPanel : MonoBehaviour
    {
        /// <summary>
        /// Cap on owned artifacts; purchases and the buy-button lock test the item count for
        /// equality with it, and the counter shows it as the denominator, e.g. "2/3".
        /// </summary>
        public const int MAX_ITEM = 3;

        public GridLayoutGroup Grid;
        public GameObject Prefab;
        public TextMeshProUGUI TCount;
        public UIArtifactDetail Detail;
        public UIArtifactLibrary Library;

        public UICommonButton BuyBtnNormal;
        public UICommonButton BuyBtnRare;
        public TextMeshProUGUI NormalPrize;
        public TextMeshProUGUI RarePrize;

        public void OnOpenLibrary()
        {
            Library.Activate();
        }
        public void Activate()
        {
            gameObject.SetActive(true);
            // These are the same literal prices that OnBuyNormal and OnBuyRare charge and put into
            // the confirm text, so a price change has to be made in each place.
            NormalPrize.text = 1500.ToString();
            RarePrize.text = 100.ToString();
        }

        public void OnBuyRare()
        {
            // Checked before the dialog opens, so a full inventory is reported without asking the
            // player to confirm.
            if (GameManager.Instance.PlayerData.Player.ItemMgr.ItemList.Count == MAX_ITEM)
            {
                CommonUIManager.Instance.ShowInfo("ui_item_max");
                return;
            }

            string strConfirm = LOCTABLE.GetString("ui_buy_item_rare_confirm");
            strConfirm = strConfirm.Replace("|price|", 100.ToString());

            // The first callback runs on confirm and performs the whole purchase; the cancel
            // callback does nothing. The gem balance is checked only here, after confirmation.
            CommonUIManager.Instance.AskBuyNoLocKey(strConfirm, () =>
            {
                if (GameManager.Instance.PlayerData.Gems < 100)
                {
                    CommonUIManager.Instance.ShowInfo("ui_gems_notenough");
                    return;
                }

                string item = string.Empty;
                int id;
                while (true)
                {
                    // Random.Range with int bounds excludes the upper bound, so this yields 1 to
                    // 12, giving names Item1 through Item12 for the rare pool.
                    id = UnityEngine.Random.Range(0, 12) + 1;
                    item = "Item" + id.ToString();
                    if (GameManager.Instance.PlayerData.Player.ItemMgr.HasItem(item) == false)
                        break;
                }
                GameManager.Instance.PlayerData.Player.ItemMgr.AddItem(item);
                GameManager.Instance.PlayerData.Gems -= 100;
                GameManager.Instance.PlayerData.Save("Gems");
                GameManager.Instance.PlayerData.SaveCurrentPlayer();
                MenuUIManager.Instance.RefreshGemGold();
                // Achievement progress is the share of the cap filled: with 2 of 3 items, 2/3 *
                // 100 = 66.67 rounds to 67, and the clamp holds any count above the cap at 100.
                float frac = GameManager.Instance.PlayerData.Player.ItemMgr.ItemList.Count / (float)MAX_ITEM;

                int percent = Mathf.RoundToInt(frac * 100);
                if (percent > 100)
                    percent = 100;

                KTGameCenter.SharedCenter().SubmitAchievement(percent, "artifacts");

                MenuUIManager.Instance.ItemPopup.Activate(item);

                RefreshItem();
                RefreshButton();

                Analytics.CustomEvent("bought_rare_item", new Dictionary<string, object>()
                {
                    { "stage", GameManager.Instance.PlayerData.CurStage },
                    { "character", GameManager.Instance.PlayerData.Player.PrefId }
                });

            }, () =>
            {
                
            }, 100,true);
        }

        public void OnBuyNormal()
        {
            if (GameManager.Instance.PlayerData.Player.ItemMgr.ItemList.Count == MAX_ITEM)
            {
                CommonUIManager.Instance.ShowInfo("ui_item_max");
                return;
            }

            string strConfirm = LOCTABLE.GetString("ui_buy_item_normal_confirm");
            strConfirm = strConfirm.Replace("|price|", 1500.ToString());

            CommonUIManager.Instance.AskBuyNoLocKey(strConfirm, () =>
            {
                if (GameManager.Instance.PlayerData.Exp < 1500)
                {
                    CommonUIManager.Instance.ShowInfo("ui_exp_notenough");
                    return;
                }

                string item = string.Empty;
                int id;
                while (true)
                {
                    // Yields 13 to 20, so normal purchases draw Item13 through Item20, a pool
                    // separate from the rare ids.
                    id = UnityEngine.Random.Range(12, 20) + 1;
                    item = "Item" + id.ToString();
                    if (GameManager.Instance.PlayerData.Player.ItemMgr.HasItem(item) == false)
                        break;
                }
                GameManager.Instance.PlayerData.Player.ItemMgr.AddItem(item);
                GameManager.Instance.PlayerData.Exp -= 1500;
                MenuUIManager.Instance.RefreshGemGold();
                GameManager.Instance.PlayerData.SaveCurrentPlayer();

                MenuUIManager.Instance.ItemPopup.Activate(item);

                RefreshItem();
                RefreshButton();

                Analytics.CustomEvent("bought_normal_item", new Dictionary<string, object>()
                {
                    { "stage", GameManager.Instance.PlayerData.CurStage },
                    { "character", GameManager.Instance.PlayerData.Player.PrefId }
                });

            }, () =>
            {
                
            }, 1500,false);
        }

        /// <summary>
        /// Locks both buy buttons while the count equals MAX_ITEM and re-enables them otherwise.
        /// </summary>
        public void RefreshButton()
        {
            if(GameManager.Instance.PlayerData.Player.ItemMgr.ItemList.Count == MAX_ITEM)
            {
                BuyBtnNormal.SetLocked(string.Empty);
                BuyBtnRare.SetLocked(string.Empty);
            }
            else
            {
                BuyBtnNormal.SetNoraml(string.Empty);
                BuyBtnRare.SetNoraml(string.Empty);
            }
        }

        public void OnClickItem()
        {
            // The clicked button comes from the EventSystem selection; its parent must carry the
            // UIArtifactsRow whose item the detail view opens with.
            GameObject obj = EventSystem.current.currentSelectedGameObject;

            UIArtifactsRow row = obj.transform.parent.GetComponent<UIArtifactsRow>();
            Detail.Activate(row.Data,this);
        }

        public void OnClose()
        {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Re-runs each row's upgrade check after a row spends currency, so every row shows whether
        /// it is still affordable; children without a UIArtifactsRow are skipped.
        /// </summary>
        public void RefreshItemButtons()
        {
            foreach (Transform trans in Grid.transform)
            {
                UIArtifactsRow ui = trans.gameObject.GetComponent<UIArtifactsRow>();
                if (ui == null)
                    continue;

                ui.RefreshButton();
            }
        }

        public void RefreshItem()
        {
            foreach (Transform trans in Grid.transform)
            {
                // Destroy is deferred to the end of the frame, so the old rows are still children
                // while the new ones are added below.
                Destroy(trans.gameObject);
            }

            PlayerData data = GameManager.Instance.PlayerData;
            List<ItemData> items = data.Player.ItemMgr.ItemList;

            TCount.text = items.Count.ToString() + "/" + MAX_ITEM;

            for (int i = 0; i < items.Count; ++i)
            {
                ItemData item = items[i];
                // Clones are activated explicitly because the template is deactivated after the
                // loop, and a clone copies its source's active state.
                GameObject obj = UnityEngine.Object.Instantiate(Prefab.gameObject, Vector3.zero, Quaternion.identity);
                obj.transform.SetParent(Grid.transform);
                obj.gameObject.SetActive(true);
                obj.transform.localPosition = Vector3.zero;
                obj.transform.localScale = Vector3.one;

                UIArtifactsRow row = obj.GetComponent<UIArtifactsRow>();
                row.Activate(item,this);


            }
            Prefab.gameObject.SetActive(false);

            Grid.SetLayoutVertical();
        }

        public void PreInit()
        {
            RefreshButton();
            RefreshItem();
        }
    }
}
