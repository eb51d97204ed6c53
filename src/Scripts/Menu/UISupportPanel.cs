/*
 * Opens and closes the support panel with sounds. Its three buttons open a mailto link whose
 * subject is a localised title plus a bracketed category and whose body is the localised support
 * text. The three handlers differ only in the category key.
 */
using UnityEngine;
using System;


namespace Game
{
    public class UISupportPanel : MonoBehaviour
    {
        public void Activate()
        {
            this.gameObject.SetActive(true);
            SoundManager.Play("audio_ui_click|Common");
        }

        public void OnClose()
        {
            this.gameObject.SetActive(false);
            SoundManager.Play("audio_ui_close|Common");
        }

        private string MyEscapeURL(string url)
        {
            return WWW.EscapeURL(url).Replace("+", "%20");
        }

        public void OnBugReport()
        {
            var LOVE_TO = "support@mail.example"; //메일을 보낼 주소
            var topic = MyEscapeURL(LOCTABLE.GetString("support_title") + "[" + LOCTABLE.GetString("ui_bugreport") + "]");
            var body = MyEscapeURL(LOCTABLE.GetString("support_body"));

            Application.OpenURL("mailto:" + LOVE_TO + "?subject=" + topic + "&body=" + body);
        }

        public void OnSuggestion()
        {
            var LOVE_TO = "support@mail.example"; //메일을 보낼 주소
            var topic = MyEscapeURL(LOCTABLE.GetString("support_title") + "[" + LOCTABLE.GetString("ui_suggestions") + "]");
            var body = MyEscapeURL(LOCTABLE.GetString("support_body"));

            Application.OpenURL("mailto:" + LOVE_TO + "?subject=" + topic + "&body=" + body);
        }

        public void OnOther()
        {
            var LOVE_TO = "support@mail.example"; //메일을 보낼 주소
            var topic = MyEscapeURL(LOCTABLE.GetString("support_title") + "[" + LOCTABLE.GetString("ui_support_other") + "]");
            var body = MyEscapeURL(LOCTABLE.GetString("support_body"));

            Application.OpenURL("mailto:" + LOVE_TO + "?subject=" + topic + "&body=" + body);
        }
    }
}
