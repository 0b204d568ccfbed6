/*
 * List item showing a recommended style type's name; taps are passed, with the item itself, to the
 * enclosing HomeMinePresenter. SetData highlights the name when the item's cid equals the
 * controller's currentSelectedStyleTypeCid. The color is set only in SetData, so a selection
 * change shows only after items are given data again.
 */
using UnityEngine;
using UnityEngine.UI;
using NSUListView;
using CyneLor.Data;

namespace CyneLor.Presenters
{
    public class StyleTypeListItemView : IUListItemView
    {
        public const string TAG = "CyneLor.Presenters.StyleTypeListItemView";

        public RecommendStyleTypeModel data { get;private set;}

        public Button button;
        public Text styleTypeName;

        private HomeMinePresenter _presenter;
        private HomeMinePresenter presenter {
            get {
                if (_presenter == null) {
                    _presenter = GetComponentInParent<HomeMinePresenter> ();
                }
                return _presenter;
            }
        }

        public override void SetData (object data)
        {
            // Clearing listeners first means a reused item holds exactly one click handler.
            OnRecycle ();

            this.data = (RecommendStyleTypeModel)data;

            button.onClick.AddListener (() => {
                presenter.OnClickStyleTypeListItem (this);
            });
            styleTypeName.text = this.data.name;

            // This reads the presenter immediately; if the item is not under a HomeMinePresenter,
            // this line throws NullReferenceException.
            int currentCid = presenter.controller.currentSelectedStyleTypeCid;
            bool isSelected = this.data.cid == currentCid;
            UpdateStyleTypeNameColor (isSelected);
        }

        void UpdateStyleTypeNameColor (bool isSelected)
        {
            // One fixed color marks the selected entry and another marks every other entry.
            if (isSelected) {
                styleTypeName.color = new Color32(100, 123, 128, 255);
            } else {
                styleTypeName.color = new Color32 (74, 74, 74, 255);
            }
        }

        public void OnRecycle ()
        {
            button.onClick.RemoveAllListeners ();

            data = null;
            styleTypeName.text = string.Empty;
        }

        public override UnityEngine.Vector2 GetItemSize (object data)
        {
            return base.GetItemSize (data);
        }
    }
}
