/*
 * Holds the key-to-text table for one language and pushes it to LocalizedText components. The
 * first read of Instance creates a GameObject that is kept across scene loads. Adding the
 * component runs Awake, which records the instance and calls Initialize; Initialize maps
 * Application.systemLanguage to a Language and loads the matching JSON text asset from Resources.
 * LoadLanguage replaces the table and, when the language differs from the current one, starts a
 * coroutine that refreshes every active LocalizedText a frame later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace CyneLor.Localization
{
    public class LanguageManager : MonoBehaviour
    {
        private Language currentLanguage;
        private static LanguageManager instance;
        /// <summary>
        /// Starts empty, so FindText returns empty strings until a language has loaded.
        /// </summary>
        private Dictionary<string, string> currentLanguageData = new Dictionary<string, string>();

        public const string TAG = "CyneLor.Localization.LanguageManager";

        public static LanguageManager Instance
        {
            get
            {
                if (instance == null)
                {
                    var go = new GameObject("LanguageManager");
                    instance = go.AddComponent<LanguageManager>();
                    DontDestroyOnLoad(go);
                }
                return instance;
            }
        }

        private void Awake()
        {
            // Set here as well as in Instance, so a manager placed in a scene also becomes the
            // instance; if several exist, the last one to wake wins.
            instance = this;
            Initialize();
        }

        private void Initialize()
        {
            var systemLanguage = Application.systemLanguage;
            Logger.debug(TAG, "system language: " + systemLanguage);
            Language language = ConvertSystemLanguage(systemLanguage);
            LoadLanguage(language);
        }

        /// <summary>
        /// 根据key获取对应的文本
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public string FindText(string key)
        {
            string value;
            // A key missing from the table gives string.Empty rather than null, so a Text bound to
            // an unknown key shows nothing.
            if (currentLanguageData.TryGetValue(key, out value))
            {
                return value;
            }

            return string.Empty;
        }

        /// <summary>
        /// 转换系统语言
        /// </summary>
        /// <param name="language"></param>
        /// <returns></returns>
        public Language ConvertSystemLanguage(SystemLanguage language)
        {
            // 中文
            if (language == SystemLanguage.Chinese ||
                language == SystemLanguage.ChineseSimplified ||
                language == SystemLanguage.ChineseTraditional)
            {
                // All three Chinese variants, simplified and traditional alike, give Chinese.
                // Every other system language, for example French, falls through to English.
                return Language.Chinese;
            }

            // 默认英文
            return Language.English;
        }

        /// <summary>
        /// 语言切换回调，重新读取当前界面文本组件
        /// </summary>
        /// <returns></returns>
        private IEnumerator OnLanguageChanged()
        {
            // Waits one frame before searching. FindObjectsOfType returns only active objects, so
            // an inactive LocalizedText picks up the new table later through OnEnable.
            yield return null;
            var allLocalizedText = FindObjectsOfType<LocalizedText>();
            foreach (var localizedText in allLocalizedText)
            {
                localizedText.UpdateText();
            }
        }

        private void LoadLanguage(Language language)
        {
            var path = GetLanguageTextAssetPath(language);
            var languageText = Resources.Load<TextAsset>("Localization/" + path);
            Dictionary<string, string> data = new Dictionary<string, string>();
            try
            {
                // languageText.text is read inside the try, so a missing asset, which leaves
                // languageText null, is caught like a parse error. In both cases the table becomes
                // the empty dictionary and every lookup returns string.Empty.
                data = JsonFx.Json.JsonReader.Deserialize<Dictionary<string, string>>(languageText.text);
            }
            catch (System.Exception e)
            {
                Logger.exception(TAG, "parse language file fail: " + path, e);
            }

            currentLanguageData = data;
            // 语言切换
            if (currentLanguage != language)
            {
                // currentLanguage starts at the enum's default value. If the first language loaded
                // equals that value, the table is still replaced but no refresh coroutine runs.
                currentLanguage = language;
                StartCoroutine(OnLanguageChanged());
            }
        }

        /// <summary>
        /// 获取对应语言文件路径
        /// </summary>
        /// <param name="language"></param>
        /// <returns></returns>
        private string GetLanguageTextAssetPath(Language language)
        {
            // Language.English maps to Resources/Localization/english; every other value, Chinese
            // included, maps to chinese_simplified.
            switch (language)
            {
                case Language.English:
                    return "english";
                default:
                    return "chinese_simplified";
            }
        }

        public Language CurrentLanguage
        {
            get { return currentLanguage; }
        }
    }
}
