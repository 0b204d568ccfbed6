/*
 * List item showing a recommended supplier's name; taps are passed, with the item itself, to the
 * enclosing HomeMinePresenter. SetData highlights the name when the supplier id equals the
 * controller's currentSelectedSupplierId. The color changes only inside SetData, so a new
 * selection appears after the list rebinds its items.
 */
using UnityEngine;
using UnityEngine.UI;
using NSUListView;
using CyneLor.Data;

namespace CyneLor.Presenters
{
    public class SupplierListItemView : IUListItemView
    {
        public const string TAG = "CyneLor.Presenters.SupplierListItemView";

        public RecommendSupplierModel data { get;private set;}

        public Button button;
        public Text supplierName;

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
            // Resetting first removes the previous binding's listener, so a reused item never
            // fires two click handlers.
            OnRecycle ();

            this.data = (RecommendSupplierModel)data;

            button.onClick.AddListener (() => {
                presenter.OnClickSupplierListItem (this);
            });
            supplierName.text = this.data.name;

            // The presenter is resolved here, not at click time; without a HomeMinePresenter
            // ancestor, this line throws NullReferenceException.
            int currentSelectedSupplierId = presenter.controller.currentSelectedSupplierId;
            bool isSelected = this.data.id == currentSelectedSupplierId;
            UpdateSupplierNameColor (isSelected);
        }

        void UpdateSupplierNameColor (bool isSelected)
        {
            // Selected and unselected suppliers use two fixed colors.
            if (isSelected) {
                supplierName.color = new Color32(100, 123, 128, 255);
            } else {
                supplierName.color = new Color32 (74, 74, 74, 255);
            }
        }

        public void OnRecycle ()
        {
            button.onClick.RemoveAllListeners ();

            data = null;
            supplierName.text = string.Empty;
        }

        public override UnityEngine.Vector2 GetItemSize (object data)
        {
            return base.GetItemSize (data);
        }
    }
}
