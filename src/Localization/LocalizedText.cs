/*
 * Fills the required Text component with the string for key from LanguageManager. This happens on
 * enable and again whenever the manager calls UpdateText after a language change.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CyneLor.Localization
{
    [RequireComponent(typeof(Text))]
    public class LocalizedText : MonoBehaviour
    {
        [Tooltip("键名")]
        public string key;

        private Text target = null;

        private Text Target
        {
            get
            {
                if (target == null)
                {
                    target = GetComponent<Text>();
                }
                return target;
            }
        }

        private void OnEnable()
        {
            UpdateText();
        }

        public void UpdateText()
        {
            // Reading Instance creates the manager if none exists yet.
            Target.text = LanguageManager.Instance.FindText(key);
        }
    }
}
