/*
 * Sets up one shop row for a product id and handles what its buttons do. Activate must run first:
 * it stores the owning panel and product id, fills in the title, bonus line, icon and (in one
 * store build) the price, and passes the id to the IAP button. The exp row is paid for in gems
 * through a confirm dialog. Gem rows end in OnPurchaseCompleted, or in OnZhiFu for the store build
 * that uses the panel's own payment screen.
 */
using UnityEngine;
using System;
using TMPro;
using CodeStage.AntiCheat.ObscuredTypes;
using DG.Tweening;
using UnityEngine.UI;

namespace Game
{
    public class UIShopItemRow : MonoBehaviour
    {

        /// <summary>
        /// Overwritten by Activate. OnZhiFu passes it on, so a row used before Activate sends this
        /// default id.
        /// </summary>
        public string ProductID = "gems1";
        public TextMeshProUGUI Desc;
        public TextMeshProUGUI Title;
        public TextMeshProUGUI Prize;
        public RawImage Icon;
        public UnityEngine.Purchasing.IAPButton IAP;
        public UIShopPanel Shop;

        /// <summary>
        /// Experience given by one exp purchase. OnBuyExp adds it, and Activate shows it in the
        /// title.
        /// </summary>
        public const int EXP_NUM = 100000;
        /// <summary>
        /// Cost of the exp package, in gems. It is used for the balance check, the confirm text,
        /// the amount deducted and the price label.
        /// </summary>
        public const int EXP_PRIZE = 150;

        /// <summary>
        /// The id picks the title, bonus line and icon. An id that matches no branch keeps the
        /// prefab's texts, but Desc is still switched on.
        /// </summary>
        public void Activate( string productId , UIShopPanel shop )
        {
            Shop = shop;
            ProductID = productId;
            // Desc is switched on here so that gems2 to gems4 show their bonus line. The gems0,
            // gems1 and exp branches hide it again.
            Desc.gameObject.SetActive(true);
            if (IAP != null)
            {
                IAP.productId = productId;
            }
            if (productId == "gems0")
            {
                Title.text = "90 " + LOCTABLE.GetString("ui_gems");
                Desc.gameObject.SetActive(false);
                Texture img = Resources.Load("UI/Shop/shop_gem1") as Texture;
                Icon.texture = img;
                // The price text is written only for this store build. Other builds keep whatever
                // the prefab or IAP button shows.
                if( GameDef.BUILD_STORE == GameDef.EStore.TapTap)
                {
                    Prize.text = "¥6.00";
                }
            }
            else if (productId == "gems1")
            {
                Title.text = "180 " + LOCTABLE.GetString("ui_gems");
                Desc.gameObject.SetActive(false);
                Texture img = Resources.Load("UI/Shop/shop_gem1") as Texture;
                Icon.texture = img;
                if (GameDef.BUILD_STORE == GameDef.EStore.TapTap)
                {
                    Prize.text = "¥12.00";
                }
            }
            else if (productId == "gems2")
            {
                Title.text = "500 " + LOCTABLE.GetString("ui_gems");
                // The percentage is fixed text joined to a localised suffix. It is not worked out
                // from the gem counts.
                Desc.text = "11% " + LOCTABLE.GetString("ui_gems_more");
                Texture img = Resources.Load("UI/Shop/shop_gem1") as Texture;
                Icon.texture = img;

                if (GameDef.BUILD_STORE == GameDef.EStore.TapTap)
                {
                    Prize.text = "¥30.00";
                }
            }
            else if (productId == "gems3")
            {
                Title.text = "1200 " + LOCTABLE.GetString("ui_gems");
                Desc.text = "33% " + LOCTABLE.GetString("ui_gems_more");
                Texture img = Resources.Load("UI/Shop/shop_gem2") as Texture;
                Icon.texture = img;
                if (GameDef.BUILD_STORE == GameDef.EStore.TapTap)
                {
                    Prize.text = "¥65.00";
                }
            }
            else if (productId == "gems4")
            {
                Title.text = "3100 " + LOCTABLE.GetString("ui_gems");
                Desc.text = "38% " + LOCTABLE.GetString("ui_gems_more");
                Texture img = Resources.Load("UI/Shop/shop_gem2") as Texture;
                Icon.texture = img;
                if (GameDef.BUILD_STORE == GameDef.EStore.TapTap)
                {
                    Prize.text = "¥160.00";
                }
            }
            else if (productId == "exp")
            {
                Title.text = "" + EXP_NUM + " EXP";
                Desc.gameObject.SetActive(false);
                // The exp price is a gem count with no currency symbol, because OnBuyExp charges
                // gems rather than money.
                Prize.text = EXP_PRIZE.ToString();
            }
        }

        /// <summary>
        /// Refuses straight away when the balance is below EXP_PRIZE. Otherwise it asks for
        /// confirmation, and only the confirm callback changes player data.
        /// </summary>
        public void OnBuyExp()
        {
            if (GameManager.Instance.PlayerData.Gems < EXP_PRIZE)
            {
                CommonUIManager.Instance.ShowInfo("ui_gems_notenough", 0, false, 1.0f);
                return;
            }
            string str = LOCTABLE.GetString("ui_buy_exp_confirm");
            // The localised text carries a |price| placeholder, and it is replaced with the gem
            // cost before display.
            str = str.Replace("|price|", EXP_PRIZE.ToString());
            CommonUIManager.Instance.AskBuyNoLocKey(str, () =>
            {
                UnityEngine.Analytics.Analytics.CustomEvent("buy_exp_package");
                {
                    PlayerData p = GameManager.Instance.PlayerData;
                    // Example: with 200 gems, 200 - 150 leaves 50 saved under "Gems". Experience
                    // then rises by 100000 and the whole player is saved.
                    p.Gems = p.Gems - EXP_PRIZE;
                    GameManager.Instance.PlayerData.Save("Gems");
                }
                GameManager.Instance.PlayerData.Exp += ( EXP_NUM );
                GameManager.Instance.PlayerData.SaveCurrentPlayer();
                // Refreshes the menu's gem display so the lower balance appears without reopening
                // the menu.
                MenuUIManager.Instance.RefreshGemGold();
                SoundManager.Play("audio_ui_buy|Common");
            }, () =>
            {

            }, EXP_PRIZE, true);
        }

        /// <summary>
        /// Does nothing outside the one store build. There it opens the panel's payment screen with
        /// this row's id and the title text Activate set, so Activate must have run.
        /// </summary>
        public void OnZhiFu()
        {
            if( GameDef.BUILD_STORE != GameDef.EStore.TapTap )
            {
                return;
            }
            Shop.ZhiFu.Activate(ProductID, Title.text);
        }

        /// <summary>
        /// shop callback after IAP purchase completed 
        /// </summary>
        /// <param name="product">what product we bought </param>
        public void OnPurchaseCompleted(UnityEngine.Purchasing.Product product)
        {
            if (product == null)
            {
                Debug.LogError("purchase internal error?");
                return;
            }
            // The confirmation text joins a localised prefix and the store's localised product
            // title.
            string str = LOCTABLE.GetString("ui_purchase_ok") + " " + product.metadata.localizedTitle;
            CommonUIManager.Instance.ShowInfoNoLocKey( str , 0, false, 1.0f);
            // Gems are credited by the product definition's id rather than by this row's
            // ProductID.
            GameManager.Instance.UpdatePurchasedGems(product.definition.id);
        }

        public void OnPurchaseFailed(UnityEngine.Purchasing.Product product, UnityEngine.Purchasing.PurchaseFailureReason reason)
        {
            // A cancel by the user is ignored on purpose. Every other failure reason shows the
            // same generic message.
            if (reason == UnityEngine.Purchasing.PurchaseFailureReason.UserCancelled)
            {
            }
            else
            {
                CommonUIManager.Instance.ShowInfo("ui_purchase_failed", 0, false , 1.0f);
            }
        }
    }
}
