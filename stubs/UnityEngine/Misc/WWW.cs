// Stand-in for UnityEngine.WWW (Unity engine): only the URL escaping the game uses (spaces become '+', as in Unity).
namespace UnityEngine
{
    public class WWW
    {
        public static string EscapeURL(string s) { return System.Net.WebUtility.UrlEncode(s); }
    }
}
