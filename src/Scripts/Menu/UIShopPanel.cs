/*
 * Builds the shop's grid of UIShopItemRow objects from prefabs and shows or hides the panel.
 * Initialize puts in an optional exp row first, then the gem rows gems0 to gems4 in that order.
 * The row prefab depends on the store build. Each row gets a reference to this panel, which gives
 * OnZhiFu access to ZhiFu.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
namespace Game
{
    public class UIShopPanel : MonoBehaviour
    {
        public GridLayoutGroup Grid;
        /// <summary>
        /// Payment screen that rows open through Shop.ZhiFu in the store build that uses it.
        /// </summary>
        public UIZhiFuPanel ZhiFu;

        /// <summary>
        /// Each call makes new rows and removes none, so calling it again would add a second set.
        /// The order in which rows are added is their order in the grid.
        /// </summary>
        public void Initialize( bool useExp )
        {
            if( useExp )
            {
                GameObject og = Instantiate(Resources.Load("UI/Shop/ShopItemRow_Exp") as GameObject);
                og.SetActive(true);
                // Activate runs before the row is parented, which fills its texts and icon with
                // the prefab's values still in place.
                og.GetComponent<UIShopItemRow>().Activate("exp", this);
                og.transform.SetParent( Grid.transform );
                // SetParent keeps world scale by default, so the local scale is set back to one to
                // match the grid's cells.
                og.transform.localScale = Vector3.one;
            }

            string prefabIcon = "UI/Shop/ShopItemRow_Normal";
            // This store build uses a different row prefab for all five gem rows. The exp row
            // prefab is the same in every build.
            if (GameDef.BUILD_STORE == GameDef.EStore.TapTap)
            {
                prefabIcon = "UI/Shop/ShopItemRow_ZhiFuBao";
            }
            {
                GameObject og = Instantiate(Resources.Load( prefabIcon ) as GameObject);
                og.SetActive(true);
                og.GetComponent<UIShopItemRow>().Activate("gems0", this);
                og.transform.SetParent(Grid.transform);
                og.transform.localScale = Vector3.one;
            }
            {
                GameObject og = Instantiate(Resources.Load(prefabIcon) as GameObject);
                og.SetActive(true);
                og.GetComponent<UIShopItemRow>().Activate("gems1", this);
                og.transform.SetParent(Grid.transform);
                og.transform.localScale = Vector3.one;
            }
            {
                GameObject og = Instantiate(Resources.Load(prefabIcon) as GameObject);
                og.SetActive(true);
                og.GetComponent<UIShopItemRow>().Activate("gems2", this);
                og.transform.SetParent(Grid.transform);
                og.transform.localScale = Vector3.one;
            }
            {
                GameObject og = Instantiate(Resources.Load(prefabIcon) as GameObject);
                og.SetActive(true);
                og.GetComponent<UIShopItemRow>().Activate("gems3", this);
                og.transform.SetParent(Grid.transform);
                og.transform.localScale = Vector3.one;
            }
            {
                GameObject og = Instantiate(Resources.Load(prefabIcon) as GameObject);
                og.SetActive(true);
                og.GetComponent<UIShopItemRow>().Activate("gems4", this);
                og.transform.SetParent(Grid.transform);
                og.transform.localScale = Vector3.one;
            }

            // Asks the grid to lay out its children vertically now that all rows are in place.
            Grid.SetLayoutVertical();
        }

        public void Activate( )
        {
            this.gameObject.SetActive(true);
        }

        public void OnClose()
        {
            this.gameObject.SetActive(false);
        }
    }
}
