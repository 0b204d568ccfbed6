/*
 * Defines a decal option whose description comes from the localisation table. It also defines a
 * list item that shows any IOpTypeListItemData as a button sized to its text. SetData and
 * GetItemSize compute width the same way, padding plus the Text's preferred width, so the measured
 * and laid-out widths agree. Taps go to the enclosing ProductDetailPresenter.
 */
using CyneLor.Localization;
using NSUListView;
using UnityEngine;
using UnityEngine.UI;

namespace CyneLor.Presenters
{
    public class OpTypeDecal : IOpTypeListItemData
    {
        public string getDescription()
        {
            return LanguageManager.Instance.FindText ("product_detail.choose_decal_button_desc");
        }
    }

    public class OpTypeListItemView : IUListItemView
    {
        public const string TAG = "CyneLor.Presenters.OpTypeListItemView";

        public IOpTypeListItemData data { get;private set;}

        public Text description;
        public Button button;
        public const float padding = 60;

        private ProductDetailPresenter _presenter;
        /// <summary>
        /// Looked up on first access and cached; while no ProductDetailPresenter ancestor is found,
        /// the result is null and the search repeats on each access.
        /// </summary>
        private ProductDetailPresenter presenter {
            get {
                if (_presenter == null) {
                    _presenter = GetComponentInParent<ProductDetailPresenter> ();
                }
                return _presenter;
            }
        }

        public override void SetData (object data)
        {
            OnRecycle ();

            this.data = (IOpTypeListItemData)data;
            description.text = this.data.getDescription ();
            // Example: a preferredWidth of 140 gives a width of 60 + 140 = 200.
            GetComponent<RectTransform> ().SetSizeWithCurrentAnchors (RectTransform.Axis.Horizontal, padding + description.preferredWidth);

            button.onClick.AddListener (() => {
                presenter.OnClickOpTypeListItem (this.data);
            });
        }

        public override Vector2 GetItemSize (object data)
        {
            Vector2 vec = base.GetItemSize (data);
            IOpTypeListItemData itemData = (IOpTypeListItemData)data;
            // Measuring writes the text into this item's own description component, so its shown
            // text changes until SetData runs again.
            description.text = itemData.getDescription ();
            float width = padding + description.preferredWidth;
            return new Vector2 (width, vec.y);
        }

        void OnRecycle ()
        {
            description.text = string.Empty;
            data = null;

            button.onClick.RemoveAllListeners ();
        }
    }
}
