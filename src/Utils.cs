using UnityEngine;
using UnityEngine.UI;

namespace CyneLor
{
    public class Utils
    {
        /// <summary>
        /// Shows a message as a Text over the parent's other children and removes it after the
        /// given seconds.
        /// </summary>
        public static void ShowToastUI(string message, Transform parent, float seconds)
        {
            var toast = new GameObject("Toast", typeof(Text));
            toast.transform.SetParent(parent, false);
            toast.transform.SetAsLastSibling();
            toast.GetComponent<Text>().text = message;
            GameObject.Destroy(toast, seconds);
        }
    }
}
