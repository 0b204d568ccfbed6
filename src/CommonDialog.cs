/*
 * Shows a confirm/cancel dialog by instantiating the UI/CommonDialog prefab from Resources under
 * the given parent. Each button first runs its optional callback and then deactivates and destroys
 * the dialog.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace CyneLor
{
    public class CommonDialog : MonoBehaviour
    {
        public Text messageText;
        public Button cancelButton;
        public Button okButton;

        public static void ShowDialog(Transform parent, string message, Action onOk, Action onCancel)
        {
            var dialogContainer = GameObject.Instantiate<GameObject>(Resources.Load<GameObject>("UI/CommonDialog"), parent);
            // The last sibling is drawn over the earlier ones, so the dialog appears on top.
            dialogContainer.transform.SetAsLastSibling();
            dialogContainer.transform.localScale = Vector3.one;
            dialogContainer.transform.localPosition = Vector3.zero;
            dialogContainer.transform.localRotation = Quaternion.identity;

            var dialog = dialogContainer.GetComponent<CommonDialog>();
            dialog.messageText.text = message;

            // The callback runs before the dialog is destroyed, and a null callback just closes
            // it.
            dialog.okButton.onClick.AddListener(() => { if (onOk != null) onOk(); dialog.HideDialog(); });
            dialog.cancelButton.onClick.AddListener(() => { if (onCancel != null) onCancel(); dialog.HideDialog(); });
        }
        private void HideDialog()
        {
            // Destroy only takes effect at the end of the frame, so deactivating hides the dialog
            // at once.
            this.gameObject.SetActive(false);
            GameObject.Destroy(this.gameObject);
        }
    }
}
