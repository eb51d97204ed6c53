using UnityEngine;
using TMPro;

namespace Game
{
    /// <summary>
    /// the Alipay (zhifubao) payment of a shop item in the TapTap build. Alipay answers to GameManager's
    /// OnAliPayOK / OnAliPayFailed; this build carries no Alipay, so every order answers not paid.
    /// </summary>
    public class UIZhiFuPanel : MonoBehaviour
    {
        public TextMeshProUGUI Title;

        protected string _productId;

        public void Activate(string productId, string title)
        {
            gameObject.SetActive(true);
            _productId = productId;
            Title.text = title;
            SoundManager.Play("audio_ui_click|Common");
        }

        public void OnPay()
        {
            gameObject.SetActive(false);
            GameManager.Instance.OnAliPayFailed(_productId);
            CommonUIManager.Instance.ShowInfo("ui_purchase_failed", 0, false, 1.0f);
        }

        public void OnClose()
        {
            gameObject.SetActive(false);
            SoundManager.Play("audio_ui_close|Common");
        }
    }
}
