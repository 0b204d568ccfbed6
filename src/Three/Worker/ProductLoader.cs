/*
 * Loads a whole product into the scene. LoadProductById first fetches user product data, then
 * product 3D data, and LoadProduct starts one load per component, cloth and model, each on a new
 * GameObject under productParent. Every RenderMesh is recorded by name, by transform and against
 * its GameObject. CheckLoadCompleted counts successful loads and raises AllReady when the count
 * reaches the total, while JSON or mesh failures raise Error through loadingEvents.
 * ChangeComponent shows the requested component, hides other active ones of the same type and
 * carries the hidden one's material over.
 */
using CyneLor.Three.Data;
using CyneLor.Three.Net;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CyneLor.Three.Worker
{
    /*
     * 成品模型加载类
     */
    public class ProductLoader
    {
        #region  public value
        /// <summary>
        /// One ObjLoader serves every mesh of the product, so its accumulated bounds set the shared
        /// scaling of productParent.
        /// </summary>
        private ObjLoader objLoader = new ObjLoader();
        //model datas
        public Dictionary<string, RenderMesh> modelMeshs = new Dictionary<string, RenderMesh>();
        //cloth datas
        public Dictionary<string, RenderMesh> clothMeshs = new Dictionary<string, RenderMesh>();
        /// <summary>
        /// Maps each mesh GameObject's transform to its RenderMesh; objFinder maps the other way.
        /// </summary>
        public Dictionary<Transform, RenderMesh> objMeshs = new Dictionary<Transform, RenderMesh>();
        public Dictionary<RenderMesh, UnityEngine.GameObject> objFinder = new Dictionary<RenderMesh, UnityEngine.GameObject>();
        //component datas
        public Dictionary<string, UnityEngine.GameObject> componentObjs = new Dictionary<string, UnityEngine.GameObject>();
        public LoadingEvent loadingEvents;

        #endregion

        #region Member Value
        /// <summary>
        /// Starts at int.MaxValue so a completion counted before LoadProduct sets the real total
        /// cannot raise AllReady.
        /// </summary>
        private int meshesNumber = int.MaxValue;
        private int completedNumber;
        private Product3dData product3dData;
        private UserProductData userProductData;
        private Transform productParent;
        private string productIdx;
        #endregion

        #region Public interface
        [HideInInspector]
        public bool isTransparent = false;
        public ThreeD threeD;

        /// <summary>
        /// Init runs first so the loader's templates exist; both URLs are formatted with the
        /// product id and threeD.isOpen, and product data is requested only after user product data
        /// arrives, because LoadProduct reads its component list.
        /// </summary>
        public void LoadProductById(string productId, Transform productParent)
        {
            productIdx = productId;
            this.objLoader.Init();
            this.productParent = productParent;

            string userApi = string.Format(HttpApi.Instance.userProductUrl, productId, threeD.isOpen);
            UserProductData.DecodeByUrl(userApi, (userProductData) =>
            {
                this.userProductData = userProductData;
                LoadProductUrl(string.Format(HttpApi.Instance.productUrl, productId, threeD.isOpen));
            }, () =>
            {
                if (loadingEvents != null)
                    loadingEvents.Invoke(LoadingEvent.EventType.Error, LoadingEvent.ErrorCode.JsonFailed);
            });
        }

        /// <summary>
        /// Requires userProductData, which is set in LoadProductById's first callback; it passes no
        /// callback, so these loads do not count toward completion.
        /// </summary>
        public void LoadInitialComponents()
        {
            var enumerator = userProductData.componentsData.componentDatas.Values.GetEnumerator();
            while (enumerator.MoveNext())
            {
                var component = enumerator.Current;
                ChangeComponent(component.jsonUrl, component.id, component.type);
            }
        }
        #endregion

        #region Member Function
        /*
         * 检查加载成果成功或失败个数
         */
        private void CheckLoadCompleted(bool isSuccess)
        {
            // A failure raises Error and is not counted, e.g. with a total of 6 and one failed
            // load the count stops at 5 and AllReady is not raised.
            if (!isSuccess)
            {
                if (loadingEvents != null)
                    loadingEvents.Invoke(LoadingEvent.EventType.Error, LoadingEvent.ErrorCode.ObjFailed);
                return;
            }
            this.completedNumber++;
            if (this.completedNumber >= meshesNumber)
            {
                if (loadingEvents != null)
                    loadingEvents.Invoke(LoadingEvent.EventType.AllReady, LoadingEvent.ErrorCode.None);
            }

        }

        /*
         * 加载成品信息
         */
        private void LoadProductUrl(string productUrl)
        {
            Product3dData.DecodeByUrl(productUrl, LoadProduct, () =>
            {
                if (loadingEvents != null)
                    loadingEvents.Invoke(LoadingEvent.EventType.Error, LoadingEvent.ErrorCode.JsonFailed);
            });
        }

        /*
         * 从url中解析成品json信息
         */
        private void LoadProduct(Product3dData dataJson)
        {
            this.product3dData = dataJson;
            // The total counts every model, cloth and component, e.g. 2 models, 3 cloths and 1
            // component give 6, and each load started below reports back through
            // CheckLoadCompleted.
            this.meshesNumber = dataJson.modelDatas.Count + dataJson.clothDatas.Count + userProductData.componentsData.componentDatas.Count ;
            this.completedNumber = 0;
            this.modelMeshs.Clear();
            this.clothMeshs.Clear();
            this.objMeshs.Clear();

            //设置多层绘制
            if (dataJson.renderType != Product3dData.RenderType.Default)
            {
                // Any render type other than Default switches to transparent mode, which puts
                // cloth objects on the "transparent" layer below and prepares the camera through
                // threeD.
                isTransparent = true;
                threeD.SetCameraForOIT();
            }


            //loading components
            var enumerator = userProductData.componentsData.componentDatas.Values.GetEnumerator();
            while(enumerator.MoveNext())
            {
                var component = enumerator.Current;
                ChangeComponent(component.jsonUrl, component.id, component.type, CheckLoadCompleted);
            }

            //先加载布料模型
            Dictionary<string, ClothData>.Enumerator clothEnumerator = dataJson.clothDatas.GetEnumerator();
            while (clothEnumerator.MoveNext())
            {
                KeyValuePair<string, ClothData> pair = clothEnumerator.Current;
                Data.RenderMesh renderMesh = new Data.RenderMesh();
                // Cloth keys are prefixed with the product id, while model keys below are used as
                // they are; Dictionary.Add throws if a name is already present.
                renderMesh.name = productIdx + "_" + pair.Key;

                renderMesh.isCloth = true;
                GameObject obj = new GameObject("ProductObj" + renderMesh.name);
                obj.transform.parent = this.productParent;
                if (isTransparent)
                {
                    obj.layer = LayerMask.NameToLayer("transparent");
                }

                // The dictionaries are filled right after the load starts, without waiting for the
                // mesh to arrive.
                this.objLoader.LoadObj(pair.Value.meshJsonData, renderMesh, obj, CheckLoadCompleted);
                this.clothMeshs.Add(renderMesh.name, renderMesh);
                this.objFinder.Add(renderMesh, obj);
                this.objMeshs.Add(obj.transform, renderMesh);
            }

            //加载配件模型
            Dictionary<string, ModelData>.Enumerator modelEnumerator = dataJson.modelDatas.GetEnumerator();
            while (modelEnumerator.MoveNext())
            {
                KeyValuePair<string, ModelData> pair = modelEnumerator.Current;
                Data.RenderMesh renderMesh = new Data.RenderMesh();
                renderMesh.name = pair.Key;
                GameObject obj = new GameObject("ProductObj" + renderMesh.name);
                obj.transform.parent = this.productParent;


                this.objLoader.LoadObj(pair.Value.meshJsonData, renderMesh, obj, CheckLoadCompleted);

                this.modelMeshs.Add(pair.Key, renderMesh);
                this.objFinder.Add(renderMesh, obj);
                this.objMeshs.Add(obj.transform, renderMesh);
            }


        }
        #endregion

        public void ChangeComponent(string jsonUrl, string id, int type, Action<bool> callBack = null)
        {
            //加载配件模型
            string componentIndex = type.ToString() + "_" + id;
            bool isExist = false;
            Material inheritMaterial = null;
            var enumerator = this.componentObjs.Keys.GetEnumerator();
            while(enumerator.MoveNext())
            {
                string key = enumerator.Current;
                if (key == componentIndex)
                {
                    this.componentObjs[componentIndex].SetActive(true);
                    isExist = true;
                }
                else if (key.Split('_')[0] == type.ToString() && componentObjs[key].activeSelf)
                {
                    this.componentObjs[key].SetActive(false);
                    if (componentObjs[key].GetComponent<Renderer>() != null)
                        inheritMaterial = componentObjs[key].GetComponent<Renderer>().material;
                }
            }

            // An already loaded component is simply reactivated, takes over the main texture of
            // the hidden one if there is one, and reports success at once.
            if (isExist)
            {
                if (inheritMaterial != null && this.componentObjs[componentIndex].GetComponent<Renderer>() != null)
                {
                    this.componentObjs[componentIndex].GetComponent<Renderer>().material.mainTexture = inheritMaterial.mainTexture;
                }
                callBack?.Invoke(true);
                return;
            }

            //在新的模型与材质信息
            Data.RenderMesh newRenderMesh = new Data.RenderMesh();
            // The object and RenderMesh are named by type only, while componentObjs uses the full
            // "type_id" key; the object is registered before its JSON arrives, so a repeat call
            // with the same key takes the reactivation path.
            newRenderMesh.name = type.ToString();
            newRenderMesh.isCloth = true;
            GameObject obj = new GameObject("ProductObj" + newRenderMesh.name);
            obj.transform.parent = this.productParent;
            this.componentObjs.Add(componentIndex, obj);

            Net.HttpServerManager.Instance.GetText(jsonUrl, (jstr) =>
            {
                MeshData meshJsonData = MeshData.Decode(jstr, jsonUrl);
                // With an inherited material the new mesh copies that material's properties
                // through LoadObjWithMat; otherwise LoadObj fetches its own textures.
                if (inheritMaterial != null)
                {
                    objLoader.LoadObjWithMat(meshJsonData, newRenderMesh, obj, inheritMaterial, callBack);
                }
                else
                {
                    objLoader.LoadObj(meshJsonData, newRenderMesh, obj, callBack);
                }
                this.clothMeshs.Add(componentIndex, newRenderMesh);
                this.objFinder.Add(newRenderMesh, obj);
                this.objMeshs.Add(obj.transform, newRenderMesh);
            }, 0);
        }
    }
}
