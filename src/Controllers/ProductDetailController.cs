/*
 * Runs the garment customisation page. PostConstructor reads product_id and is_open from the
 * request and passes the token and is_open to the 3D module. It then subscribes to the module's
 * loading, interaction and message events, starts the model load, and fires four independent
 * requests for fabrics, decals, components and accessories. Responses may land in any order: the
 * fabric and decal lists fill as each one arrives, while the category list is rebuilt from
 * whichever component and accessory data is present. The user's picks in the presenter come back
 * here and are turned into info objects for the 3D module.
 */
using Karma;
using Karma.Metadata;
using CyneLor.Data;
using CyneLor.Localization;
using CyneLor.Net;
using CyneLor.Presenters;
using CyneLor.Services;
using CyneLor.Three;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

namespace CyneLor.Controllers
{
    /// <summary>
    /// 产品详情页面控制器
    /// </summary>
    [Controller]
    public class ProductDetailController : IController
    {
        public const string TAG = "CyneLor.Controllers.ProductDetailController";

        public ProductDetailPresenter presenter { get; private set; }

        /// <summary>
        /// 产品Id
        /// </summary>
        public int productId { get; private set; }

        /// <summary>
        /// 0: 来自c++传递
        /// 1: 来自web端传递
        /// </summary>
        public int isOpen { get; private set; }

        /// <summary>
        /// 所有面料数据
        /// </summary>
        public FabricsModel fabricsModel { get; private set; }

        /// <summary>
        /// 所有贴花数据
        /// </summary>
        public DecalsModel decalsModel { get; private set; }

        public AccessTokenService accessTokenService { get; private set; }

        /// <summary>
        /// 所有部件的数据
        /// </summary>
        public ComponentsModel componentsModel { get; private set; }
        
        /// <summary>
        /// 目前选中的部件类型
        /// </summary>
        public ComponentTypeModel currentSelectedComponentType { get; private set; }

        /// <summary>
        /// 辅料数据
        /// </summary>
        public AccessoriesModel accessoriesModel { get; private set; }

        /// <summary>
        /// 当前选中的辅料类型
        /// </summary>
        public AccessoryTypeModel currentSelectedAccessoryType { get; private set; }

        /// <summary>
        /// Fixed entries for the fabric and decal categories. They always head the category list,
        /// before the component and accessory types.
        /// </summary>
        public readonly OpTypeFabric opTypeFabricData = new OpTypeFabric();
        public readonly OpTypeDecal opTypeDecalData = new OpTypeDecal();

        public void OnDestroy()
        {
        }

        /// <summary>
        /// 从IRequest中解析数据
        /// </summary>
        private bool ExtractParametersFromIRequest()
        {
            var request = presenter.container.Resolve<IRequest>();
            var ps = request.parameters;
            // 产品ID
            object productIdObj = null;
            if (ps.TryGetValue("product_id", out productIdObj))
            {
                // Both casts are unboxing conversions, so the parameters must be stored as boxed
                // ints; a long or a string would throw InvalidCastException.
                this.productId = (int)productIdObj;
                Logger.debug(TAG, "productId = {0}", this.productId);
            }
            else
            {
                Logger.error(TAG, "missing parameter: product_id");
                presenter.router.Back();
                return false;
            }

            object isOpenObj = null;
            if (ps.TryGetValue("is_open", out isOpenObj))
            {
                this.isOpen = (int)isOpenObj;
            }
            return true;
        }

        /// <summary>
        /// 页面切换时的回调方法
        /// </summary>
        public void PostConstructor(ProductDetailPresenter presenter)
        {
            this.presenter = presenter;

            this.accessTokenService = this.presenter.container.Resolve<AccessTokenService>();

            if (!ExtractParametersFromIRequest())
            {
                return;
            }

            // The token and isOpen are set on the 3D module before LoadProductById, so the load
            // starts with both in place.
            this.presenter.threeDModule.SetNetToken(accessTokenService.accessToken);
            presenter.threeDModule.SetIsOpen(this.isOpen);

            // The mask stays up until the 3D module raises AllReady or Error.
            presenter.ShowWaitingMask(true);
            // Listeners are attached before the load call, so events it raises reach these
            // handlers.
            presenter.threeDModule.LoadingEvents.AddListener(OnThreeDModuleLoadingEvent);
            presenter.threeDModule.InteractionEvents.AddListener(OnThreeDModuleInteractionEvent);
            presenter.threeDModule.MessageEvents.AddListener(OnThreeDModuleMessageEvent);
            presenter.threeDModule.LoadProductById(productId.ToString());

            // 发送获取面料/贴花的请求
            {
                // Each URL pattern is formatted with productId and then isOpen. For example,
                // product 42 with is_open 1 fills the placeholders with 42 and 1.
                var fabricsUrl = string.Format(HttpApi.Instance.getFabricsUrl, productId, isOpen);
                FabricsModel.DecodeByUrl(fabricsUrl, OnGetFabricsSuccess, OnGetFabricsFail);
                // Called with null right after the request is sent; OnGetFabricsSuccess calls it
                // again with the data.
                presenter.FillFabricListView(null);

                {
                    var decalsUrl = string.Format(HttpApi.Instance.getDecalsUrl, productId, isOpen);
                    DecalsModel.DecodeByUrl(decalsUrl, OnGetDecalsSuccess, OnGetDecalsFail);
                    presenter.FillDecalListView(null);

                    {
                        var componentsUrl = string.Format(HttpApi.Instance.getComponents, productId, isOpen);
                        ComponentsModel.DecodeByUrl(componentsUrl, OnGetComponentsSuccess, OnGetComponentsFail);

                        {
                            var accessoriesUrl = string.Format(HttpApi.Instance.getAccessories, productId, isOpen);
                            AccessoriesModel.DecodeByUrl(accessoriesUrl, OnGetAccessoriesSuccess, OnGetAccessoriesFail);

                            // Fills the category list now from whatever models are already set.
                            // The component and accessory success callbacks rebuild it as each
                            // response arrives.
                            UpdateOpTypeListView();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 切换辅料类型的回调方法
        /// </summary>
        public void OnChooseAccessoryType(AccessoryTypeModel type)
        {
            // Also reached from the 3D module's PotentialAccessorySelected message, not only from
            // a click in the presenter.
            currentSelectedAccessoryType = type;
            presenter.FillAccessoryListView(type.accessories);
        }

        /// <summary>
        /// 更换辅料的方法
        /// </summary>
        public void ChangeAccessory(AccessoryModel data)
        {
            // Component ids are converted to strings for the 3D module and sent together with
            // productId and the accessory's type number and colour data.
            var accessoryInfo = new AccessoryInfo(data.typeNumber, data.baseColor, data.colorUrl, 
                this.productId.ToString(), data.componentIds.ConvertAll<string>(x => x.ToString()));
            presenter.threeDModule.ChangeAccessory(accessoryInfo);
        }

        /// <summary>
        /// 获得所有辅料数据失败
        /// </summary>
        private void OnGetAccessoriesFail(string error)
        {
            Logger.error(TAG, "get accessories fail: " + error);
        }

        /// <summary>
        /// 获得所有辅料数据成功
        /// </summary>
        private void OnGetAccessoriesSuccess(AccessoriesModel data)
        {
            Logger.debug(TAG, "get accessories success.");

            // The model is stored before the rebuild because UpdateOpTypeListView reads the field,
            // not the argument.
            accessoriesModel = data;
            // 更新分类列表
            UpdateOpTypeListView();
        }

        private void UpdateOpTypeListView()
        {
            // Entries go in this order: fabric, decal, component types, accessory types. A model
            // that is still null adds nothing; for example, with 3 component types loaded and
            // accessories pending, the list holds 5 entries.
            var datas = new List<object>();
            datas.Add(opTypeFabricData);
            datas.Add(opTypeDecalData);
            if (componentsModel != null)
            {
                foreach (var type in componentsModel.componentTypes)
                {
                    datas.Add(type);
                }
            }
            if (accessoriesModel != null)
            {
                foreach (var type in accessoriesModel.accessoryTypes)
                {
                    datas.Add(type);
                }
            }
            presenter.FillOpTypeListView(datas);
        }

        /// <summary>
        /// 获得部件数据失败了
        /// </summary>
        private void OnGetComponentsFail(string error)
        {
            Logger.error(TAG, "get components fail: " + error);
        }

        /// <summary>
        /// 获得部件数据成功了
        /// </summary>
        private void OnGetComponentsSuccess(ComponentsModel data)
        {
            Logger.debug(TAG, "get components success.");
            // Whichever of components and accessories arrives second, the rebuild after it shows
            // both.
            componentsModel = data;

            // 更新分类列表
            UpdateOpTypeListView();
        }

        /// <summary>
        /// 获得贴花数据失败了
        /// </summary>
        private void OnGetDecalsFail(string error)
        {
            Logger.error(TAG, "get decals fail: " + error);
        }

        /// <summary>
        /// 获得贴花数据成功了
        /// </summary>
        private void OnGetDecalsSuccess(DecalsModel data)
        {
            Logger.debug(TAG, "get decals success.");
            decalsModel = data;
            // Refills the decal list that was first filled with null.
            presenter.FillDecalListView(data);
        }

        /// <summary>
        /// 获得面料数据失败了
        /// </summary>
        private void OnGetFabricsFail(string error)
        {
            Logger.error(TAG, "get fabrics fail: " + error);
        }

        /// <summary>
        /// 获得面料数据成功了
        /// </summary>
        private void OnGetFabricsSuccess(FabricsModel data)
        {
            Logger.debug(TAG, "get fabrics success.");
            fabricsModel = data;
            presenter.FillFabricListView(data);
        }

        private void OnThreeDModuleInteractionEvent(InteractionEvent.EventType eventType, InteractionEvent.ErrorCode errorCode)
        {
            Logger.debug(TAG, "ThreeDModuleInteractionEvent({0},{1})", eventType, errorCode);
            // Only the NoSelectedMaterial error produces a message; every other interaction event
            // is just logged.
            if (eventType == InteractionEvent.EventType.Error)
            {
                if (errorCode == InteractionEvent.ErrorCode.NoSelectedMaterial)
                {
                    ShowError("product_detail.no_selected_material");
                }
            }
        }

        private void ShowError(string key)
        {
            presenter.ShowErrorToast(LanguageManager.Instance.FindText(key));
        }

        private void OnThreeDModuleLoadingEvent(LoadingEvent.EventType eventType, LoadingEvent.ErrorCode errorCode)
        {
            Logger.debug(TAG, "ThreeDModuleLoadingEvent({0},{1})", eventType, errorCode);
            // Both AllReady and Error remove the mask, so a failed load does not leave the page
            // blocked. Other loading events leave the mask up.
            if (eventType == LoadingEvent.EventType.AllReady)
            {
                presenter.ShowWaitingMask(false);
            }
            if (eventType == LoadingEvent.EventType.Error)
            {
                presenter.ShowWaitingMask(false);
            }
        }

        public void OnThreeDModuleMessageEvent(MessageEvent.EventType eventType, string args)
        {
            if (eventType == MessageEvent.EventType.PotentialAccessorySelected)
            {
                // args carries the accessory type number of the newly selected part, which is
                // matched by exact string equality against AccessoryTypeModel.number.
                var accessoryTypeNumber = args;
                // The message is ignored until the accessories have loaded.
                if (accessoriesModel != null)
                {
                    var type = accessoriesModel.accessoryTypes.Find(x => x.number == accessoryTypeNumber);
                    if (type != null)
                    {
                        OnChooseAccessoryType(type);
                    }
                    else
                    {
                        Logger.debug(TAG, "没有找到匹配的辅料类型：{0}", accessoryTypeNumber);
                    }
                }
            }
        }

        /// <summary>
        /// 更换面料
        /// </summary>
        public void ChangeFabric(FabricModel data, Texture2D thumb)
        {
            var fabricInfo = new FabricInfo(data.colorUrl, data.width, data.height, data.normalUrl);
            presenter.threeDModule.ChangeFabric(fabricInfo, thumb);

            Logger.debug(TAG, "关联的辅料数量：" + data.accessories.Count);
            // Every accessory linked to the fabric is applied through ChangeAccessory, in the
            // enumeration order of the accessories dictionary.
            foreach (System.Collections.Generic.KeyValuePair<int, AccessoryModel> pair in data.accessories)
            {
                ChangeAccessory(pair.Value);
            }
        }

        /// <summary>
        /// 增加贴花
        /// </summary>
        public void AddDecal(DecalModel data, Texture2D thumb)
        {
            // The thumbnail texture is passed to the 3D module along with the decal.
            var decalInfo = new DecalInfo(data.colorUrl, data.width, data.height);
            presenter.threeDModule.AddDecal(decalInfo, thumb);
        }

        /// <summary>
        /// 更换部件
        /// </summary>
        public void ChangeComponent(ComponentModel data)
        {
            // The picked component is always applied first, and linked components follow only when
            // it has exactly one group id.
            ChangeSingleComponent(data);
            // Components with zero or several group ids change nothing else.
            if (data.groupId.Count == 1)
            { 
                // 如果有关联部件的话
                int i = 0;
                var groupId = data.groupId[0];
                // In each other component type, the first component listing the same group id is
                // applied. For example, picking a collar in group 7 also swaps in the first sleeve
                // and the first cuff listing 7, and i ends at 2.
                foreach (var typeModel in componentsModel.componentTypes)
                {
                    // 并且这个部件类型与当前部件类型不一样
                    if (typeModel.typeId != data.type)
                    {
                        // 各种具体部件
                        foreach (var componentModel in typeModel.components)
                        {
                            // 这个部件的部件组里有同一个ID那么就应该是关联部件变换了
                            if (componentModel.groupId.IndexOf(groupId) >= 0)
                            {
                                i++;
                                ChangeSingleComponent(componentModel);
                                // The break limits each type to one linked component.
                                break;
                            }
                        }
                    }
                }
                Logger.debug(TAG, "关联部件组其余部件数量：{0}", i);
            }
        }

        private void ChangeSingleComponent(ComponentModel data)
        {
            // The component id is sent as a string, together with its json URL and type.
            var componentInfo = new ComponentInfo(data.jsonUrl, data.id.ToString(), data.type);
            presenter.threeDModule.ChangeComponent(componentInfo);
        }

        /// <summary>
        /// 切换部件类型
        /// </summary>
        public void OnChooseComponentType(ComponentTypeModel componentType)
        {
            currentSelectedComponentType = componentType;
            presenter.FillComponentListView(componentType.components);
        }

        public void ResetThreeDModel()
        {
            // The reset is left entirely to the 3D module.
            presenter.threeDModule.ResetCloth();
        }
    } // end of class ProductDetailController
} // end of namespace CyneLor.Controllers
