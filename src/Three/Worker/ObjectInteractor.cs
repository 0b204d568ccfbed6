/*
 * Handles pointer input on a loaded garment and restyles what the user picks. A click on a cloth
 * mesh selects one material slot, or every slot sharing its group name across all cloth meshes,
 * and tints them gray briefly. A press on a placed decal selects it and drags it over surfaces
 * until release. The selection lives in three parallel lists that ChangeAccessory and ChangeFabric
 * recolor or retexture, with textures fetched asynchronously through HttpServerManager. Decals
 * made by AddDecal are tracked in existedProjections, and the one in projectionRenderer is what
 * the move, resize, delete and cancel methods act on; outcomes are reported through
 * interactionEvents and messageEvents.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LlockhamIndustries.Decals;
using UnityEngine;
using CyneLor.Three.Data;
using CyneLor.Three.Net;
using UnityEngine.EventSystems;


namespace CyneLor.Three.Worker
{
    public class ObjectInteractor : MonoBehaviour
    {
        /// <summary>
        /// Supplies the lookups used here: objMeshs maps a hit transform to its RenderMesh,
        /// clothMeshs holds cloth meshes keyed by an id string, objFinder maps a RenderMesh back to
        /// its GameObject, and modelMeshs and componentObjs feed ShowOrHideModel and ResetCloth.
        /// </summary>
        public ProductLoader productManager; // produce 生产线
        public InteractionEvent interactionEvents;
        public MessageEvent messageEvents;


        /// <summary>
        /// Seconds the gray selection tint stays before Update puts the saved colors back.
        /// </summary>
        public float setMaterialChangeTime = 0.2f;
        /// <summary>
        /// Countdown for the tint; it is positive only while a tint is showing.
        /// </summary>
        private float materialChangeTime;
        /// <summary>
        /// These three lists are parallel: slot i of each describes the same material. Every add
        /// must push to all three and every clear must clear all three, because the restore loops
        /// index selectOldColors using selectMaterials' count.
        /// </summary>
        private List<Material> selectMaterials = new List<Material>();
        private List<MaterialData> selectMaterialDatas = new List<MaterialData>();
        private List<Color> selectOldColors = new List<Color>();
        /// <summary>
        /// Screen position at the press, compared on release to tell a click from a drag.
        /// </summary>
        private Vector3 beginMousePosition;

        private Vector3 _vec3TargetScreenSpace;
        private Vector3 _vec3TargetWorldSpace;
        private Vector3 _vec3MouseScreenSpace;
        private Vector3 _vec3Offset;

        /// <summary>
        /// The selected or freshly added decal; null means no decal is selected.
        /// </summary>
        [HideInInspector]
        public ProjectionRenderer projectionRenderer;
        /// <summary>
        /// Every decal created by AddDecal. The value is overwritten with the decal's current
        /// localScale at each press in OnMouseDown.
        /// </summary>
        public Dictionary<ProjectionRenderer, Vector3> existedProjections = new Dictionary<ProjectionRenderer, Vector3>();

        void Update()
        {
            #region 材质计时器

            // The restore runs once, on the frame the timer drops below zero. With 0.2 s and 0.016
            // s frames, 12 frames leave 0.008 and the 13th gives -0.008, so the colors restore
            // then. The lists are not cleared, so the selection outlives the tint.
            if (materialChangeTime > 0)
            {
                materialChangeTime -= Time.deltaTime;
                if (materialChangeTime < 0)
                    for (int i = 0; i < selectMaterials.Count; i++)
                        selectMaterials[i].color = selectOldColors[i];
            }

            #endregion

            // Both the EventSystem's own test and a full raycast at the mouse are checked. Any UI
            // under the pointer blocks every world interaction this frame, releases included.
            // EventSystem.current must exist.
            if (EventSystem.current.IsPointerOverGameObject() || IsPointerOverGameObject(Input.mousePosition)) return; // ui

            // Two-finger touches are excluded so a pinch does not start a drag. Each press starts
            // a coroutine that lives until the button is released.
            if (Input.GetMouseButtonDown(0) && Input.touchCount != 2)
            {
                beginMousePosition = Input.mousePosition;
                StartCoroutine(OnMouseDown());
            }

            // On release, a selected decal is dropped first. Only when no decal is selected does
            // the click go on to material selection.
            if (Input.GetMouseButtonUp(0))
            {
                var ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                RaycastHit hit;

                // 没有碰撞到物体
                if (!Physics.Raycast(ray, out hit))
                    return;

                // hit the nothing
                if (hit.transform == null) return;

                // 有选中贴花

                if (projectionRenderer != null)
                {
                    // The cast expects a Metallic projection, as AddDecal creates. Setting the
                    // albedo back to white undoes the gray selection tint.
                    var decalMetallic = (Metallic)projectionRenderer.Projection;
                    decalMetallic.albedo.Color = Color.white;
                    projectionRenderer.UpdateProjection();

                    // 将贴花粘附到模型上
                    if (projectionRenderer.transform.parent == null)
                    {
                        // A decal without a parent is one fresh from AddDecal. Its first release
                        // parents it to whatever was hit, so it follows that object afterwards,
                        // and snaps it to the hit point. An already parented decal is only
                        // deselected.
                        projectionRenderer.transform.parent = hit.transform;
                        projectionRenderer.transform.position = hit.point;
                        // Pointing the forward axis along the reversed surface normal aims the
                        // projection into the surface.
                        projectionRenderer.transform.rotation = Quaternion.LookRotation(-hit.normal, Vector3.up);
                        projectionRenderer = null;
                        interactionEvents?.Invoke(InteractionEvent.EventType.DecalPut, InteractionEvent.ErrorCode.None);
                        return;
                    }
                    else
                    {
                        projectionRenderer = null;
                        return;
                    }
                }

                // A move of over 10 pixels counts as a drag and selects nothing. Press at
                // (100,100) and release at (106,108) gives distance 10, still a click; (108,108)
                // gives about 11.3 and returns.
                if (Vector3.Distance(beginMousePosition, Input.mousePosition) > 10f) return;

                var meshFilter = hit.transform.GetComponent<MeshFilter>();
                var meshRenderer = hit.transform.GetComponent<MeshRenderer>();
                if (meshFilter == null) return;

                RenderMesh renderMesh = null;
                // Only transforms the loader registered, whose RenderMesh is flagged isCloth, can
                // be selected.
                if (productManager.objMeshs.ContainsKey(hit.transform))
                    renderMesh = productManager.objMeshs[hit.transform];
                if (renderMesh == null || !renderMesh.isCloth) return;

                // triangleIndex * 3 is where the hit triangle's first vertex index sits in the
                // index buffer; triangle 5 gives 15. The result is used as a slot in both
                // materialDatas and the renderer's materials, and a negative value ends the click.
                int materialIdx = renderMesh.GetMaterialIdxByIndex(hit.triangleIndex * 3);
                if (materialIdx < 0) return;

                // The previous tint is undone before the lists are emptied. Otherwise the saved
                // colors would be lost and those materials would stay gray.
                if (selectMaterials.Count != 0)
                {
                    for (int i = 0; i < selectMaterials.Count; i++)
                    {
                        selectMaterials[i].color = selectOldColors[i];
                    }
                    selectMaterials.Clear();
                    selectMaterialDatas.Clear();
                    selectOldColors.Clear();
                }

                MaterialData materialData = renderMesh.materialDatas[materialIdx];
                // An empty group name selects just the hit slot. A named group selects every slot
                // with that name in every cloth mesh, the hit one included.
                if (materialData.groupName == string.Empty)
                {
                    selectMaterialDatas.Add(renderMesh.materialDatas[materialIdx]);
                    // Renderer.materials hands back this renderer's own material instances, so the
                    // gray affects only this object.
                    var selectMat = meshRenderer.materials[materialIdx];
                    selectMaterials.Add(selectMat);
                    selectOldColors.Add(selectMat.color);
                    selectMat.color = Color.gray;
                }
                else
                {
                    // Sent before the group is gathered; it carries the group name only.
                    messageEvents?.Invoke(MessageEvent.EventType.PotentialAccessorySelected, materialData.groupName);
                    foreach (RenderMesh clothMesh in productManager.clothMeshs.Values)
                    {
                        for (int j = 0; j < clothMesh.materialDatas.Length; j++)
                        {
                            if (clothMesh.materialDatas[j].groupName == materialData.groupName)
                            {
                                selectMaterialDatas.Add(clothMesh.materialDatas[j]);
                                // Slot j of materialDatas matches slot j of the renderer's
                                // materials, so the same index picks the material to tint.
                                var groupMat = productManager.objFinder[clothMesh].GetComponent<MeshRenderer>().materials[j];
                                selectMaterials.Add(groupMat);
                                selectOldColors.Add(groupMat.color);
                                groupMat.color = Color.gray;
                            }
                        }
                    }
                }

                // Starts the countdown once the whole selection is tinted, whether it is one slot
                // or a group.
                materialChangeTime = setMaterialChangeTime;
                interactionEvents?.Invoke(InteractionEvent.EventType.MaterialSelected, InteractionEvent.ErrorCode.None);
            }
        }

        /// <summary>
        /// Runs once per physics step while the left button is held. It either drags the selected
        /// decal or looks for a decal under the pointer.
        /// </summary>
        IEnumerator OnMouseDown()
        {
            while (Input.GetMouseButton(0))
            {
                // With a decal selected, each step moves it to the surface point under the pointer
                // and turns it to face into that surface. When the ray hits nothing the decal
                // stays where it was.
                if (projectionRenderer != null)
                {
                    Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                    RaycastHit hit;
                    if (Physics.Raycast(ray, out hit))
                    {
                        projectionRenderer.transform.position = hit.point;
                        projectionRenderer.transform.rotation = Quaternion.LookRotation(-hit.normal, Vector3.up);
                    }

                }
                else
                {
                    Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                    RaycastHit hit;
                    if (Physics.Raycast(ray, out hit))
                    {

                        if (hit.transform == null)
                        {
                            yield return new WaitForFixedUpdate();
                        }

                        // A Dictionary may not be changed while its key collection is being
                        // enumerated, so the keys are copied first.
                        List<ProjectionRenderer> buffer = new List<ProjectionRenderer>(existedProjections.Keys);
                        foreach (var key in buffer)
                        {
                            existedProjections[key] = key.transform.localScale;
                        }

                        foreach (KeyValuePair<ProjectionRenderer, Vector3> kvp in existedProjections)
                        {
                            // The hit point is moved into the decal's local space. A point within
                            // ±0.5 on every axis lies inside the box set by the decal's transform.
                            // For an unrotated decal at the origin with scale (0.6,0.6,0.18),
                            // world (0.2,0,0.05) becomes local (0.33,0,0.28) and matches.
                            Vector3 localHitPoint = kvp.Key.transform.InverseTransformPoint(hit.point);
                            if (Mathf.Abs(localHitPoint.x) < 0.5f && Mathf.Abs(localHitPoint.y) < 0.5f && Mathf.Abs(localHitPoint.z) < 0.5f)
                            {
                                // The loop does not stop at the first match. Each match is tinted
                                // gray, and the last one in enumeration order ends up selected;
                                // later steps then drag it.
                                projectionRenderer = kvp.Key;
                                // This call has no null-conditional, so interactionEvents must be
                                // assigned whenever a decal can be pressed.
                                interactionEvents.Invoke(InteractionEvent.EventType.DecalSelected, InteractionEvent.ErrorCode.None);
                                Metallic decalMetallic = (Metallic)projectionRenderer.Projection;
                                decalMetallic.albedo.Color = Color.gray;

                                projectionRenderer.UpdateProjection();
                            }
                        }
                    }
                }

                // One iteration per fixed step. The loop ends once the button is up, while Update
                // handles the release itself.
                yield return new WaitForFixedUpdate();
            }
        }

        /// <summary>
        /// 更换配件
        /// </summary>
        internal void ChangeAccessory(AccessoryInfo accessoryInfo)
        {
            // The old selection is restored and emptied first, because the accessory defines a new
            // one.
            if (selectMaterials.Count != 0)
            {
                for (int i = 0; i < selectMaterials.Count; i++)
                {
                    selectMaterials[i].color = selectOldColors[i];
                }
                selectMaterials.Clear();
                selectMaterialDatas.Clear();
                selectOldColors.Clear();
            }

            // A cloth mesh is taken when its id contains clothingId or any componentId as a
            // substring, so clothingId "12" also matches "A123". Within such meshes, only slots
            // whose group name equals accessoryInfo.number are collected. A mesh matching both
            // tests has its slots added twice, and the recoloring below then writes them twice.
            foreach (string selectID in productManager.clothMeshs.Keys)
            {
                if (selectID.Contains(accessoryInfo.clothingId))
                {
                    for (int j = 0; j < productManager.clothMeshs[selectID].materialDatas.Length; j++)
                    {
                        if (productManager.clothMeshs[selectID].materialDatas[j].groupName == accessoryInfo.number)
                        {
                            selectMaterialDatas.Add(productManager.clothMeshs[selectID].materialDatas[j]);
                            var removeFabricMat = productManager.objFinder[productManager.clothMeshs[selectID]].GetComponent<MeshRenderer>().materials[j];
                            selectMaterials.Add(removeFabricMat);
                            // No gray tint is applied here; the color is stored only to keep the
                            // lists parallel, and it is replaced below.
                            selectOldColors.Add(removeFabricMat.color);
                        }
                    }
                }
                foreach (string componentId in accessoryInfo.componentIds)
                {
                    if (selectID.Contains(componentId))
                    {
                        for (int k = 0; k < productManager.clothMeshs[selectID].materialDatas.Length; k++)
                        {
                            if (productManager.clothMeshs[selectID].materialDatas[k].groupName == accessoryInfo.number)
                            {
                                selectMaterialDatas.Add(productManager.clothMeshs[selectID].materialDatas[k]);
                                var havefabricMat = productManager.objFinder[productManager.clothMeshs[selectID]].GetComponent<MeshRenderer>().materials[k];
                                selectMaterials.Add(havefabricMat);
                                selectOldColors.Add(havefabricMat.color);
                            }
                        }
                    }
                }
            }

            // Nothing matched, so an error is raised and the selection stays empty.
            if (selectMaterials.Count == 0)
            {
                interactionEvents?.Invoke(InteractionEvent.EventType.Error, InteractionEvent.ErrorCode.NoMatchedAccessory);
                return;
            }

            Color factColor = Color.white;
            // baseColor is read as "#RRGGBB": characters 1–2, 3–4 and 5–6 are hex bytes divided by
            // 255, and the first character is skipped. "#FF8000" gives (1, 0.502, 0, 1). An empty
            // string leaves white, and a string shorter than seven characters makes Substring
            // throw.
            if (accessoryInfo.baseColor != string.Empty)
            {
                string colorstr = accessoryInfo.baseColor;
                factColor = new Color(Int32.Parse(colorstr.Substring(1, 2), System.Globalization.NumberStyles.AllowHexSpecifier) / 255f, Int32.Parse(colorstr.Substring(3, 2), System.Globalization.NumberStyles.AllowHexSpecifier) / 255f, Int32.Parse(colorstr.Substring(5, 2), System.Globalization.NumberStyles.AllowHexSpecifier) / 255f, 1f);
            }
            // The saved colors are also set to the new color, so a later tint restore keeps the
            // accessory color. Clearing mainTexture shows the flat color until any texture
            // arrives.
            for (int i = 0; i < selectMaterials.Count; i++)
            {
                selectMaterials[i].color = factColor;
                selectOldColors[i] = factColor;
                selectMaterials[i].mainTexture = null;
            }

            // 改贴图
            if (accessoryInfo.colorUrl == string.Empty) return;
            // The texture arrives later and goes to the parts selected now, not to a later selection.
            var accessoryMaterials = new List<Material>(selectMaterials);
            // The callback may run after further clicks. The local function captures
            // accessoryMaterials, so the texture lands on the materials chosen by this call.
            HttpServerManager.Instance.GetTexture(accessoryInfo.colorUrl, OnChangeAccessory, 3);

            void OnChangeAccessory(Texture2D texture)
            {
                // On failure the materials keep the flat color set above. This call has no
                // null-conditional, so interactionEvents must be set.
                if (texture == null)
                {
                    interactionEvents.Invoke(InteractionEvent.EventType.Error, InteractionEvent.ErrorCode.FabricColorFailed);
                    return;
                }

                for (int i = 0; i < accessoryMaterials.Count; i++)
                {
                    accessoryMaterials[i].mainTexture = texture;
                }
            }
        }

        #region 贴花操作接口

        /// <summary>
        /// Puts back each object's materials from its RenderMesh, discarding tints, fabrics and
        /// textures. It then destroys every decal and hides all component objects before
        /// LoadInitialComponents, so only the loader's initial set ends up shown.
        /// </summary>
        public void ResetCloth()
        {
            GameObject go = null;
            RenderMesh renderMesh = null;
            foreach (var item in productManager.objFinder)
            {
                go = item.Value;
                renderMesh = item.Key;
                go.GetComponent<MeshRenderer>().materials = renderMesh.materials;
            }

            foreach (var item in existedProjections)
                Destroy(item.Key.gameObject);
            // Cleared after the loop, since the dictionary cannot change while it is being
            // enumerated.
            existedProjections.Clear();

            foreach (var item in productManager.componentObjs.Values)
                item.SetActive(false);

            productManager.LoadInitialComponents();
        }

        public void AddDecal(string colorUrl, float width, float height, Texture2D thumb = null)
        {
            GameObject print = new GameObject("print");
            ProjectionRenderer newProjectionRenderer = print.AddComponent<ProjectionRenderer>();
            newProjectionRenderer.InitializeRenderer();

            Vector3 scale = Vector3.one;
            
            // Only the x scale of this object and its parent is read, so a parent is required.
            // With both scales 1, width 20 and height 10 give x = 20×0.06 = 1.2 and y = 0.6, while
            // depth is fixed at 0.18.
            float modelScale = transform.localScale.x * transform.parent.localScale.x;
            scale.x = modelScale * width * 0.1f * 0.6f;
            scale.y = modelScale * height * 0.1f * 0.6f;
            scale.z = 0.18f;
            newProjectionRenderer.transform.localScale = scale;

            Metallic metallic = ScriptableObject.CreateInstance<Metallic>();


            // Without a thumbnail, the decal waits at (1,1,1) and is registered and selected only
            // once the texture arrives; a failed fetch destroys it. With a thumbnail, it is
            // registered and selected at once, and the full texture replaces the thumbnail later;
            // a failed fetch leaves the thumbnail decal in place.
            if (thumb == null)
            {
                newProjectionRenderer.transform.position = Vector3.one;
                HttpServerManager.Instance.GetTexture(colorUrl, (texture) =>
                {
                    if (texture==null)
                    {
                        interactionEvents?.Invoke(InteractionEvent.EventType.Error, InteractionEvent.ErrorCode.DecalColorFailed);
                        Destroy(print);
                        return;
                    }

                    metallic.albedo.Texture = texture;
                    metallic.albedo.Color = Color.white;
                    metallic.metallic.Glossiness = 0;
                    metallic.metallic.Metallicity = 0;
                    metallic.Update();
                    metallic.UpdateProperties();
                    newProjectionRenderer.Projection = metallic;
                    newProjectionRenderer.UpdateProjection();

                    // Selecting the new decal means the next press drags it and the first release
                    // attaches it to the surface hit.
                    this.projectionRenderer = newProjectionRenderer;
                    existedProjections.Add(newProjectionRenderer, Vector3.one);
                    interactionEvents?.Invoke(InteractionEvent.EventType.DecalReady, InteractionEvent.ErrorCode.None);
                }, 3);
            }
            else
            { 
                metallic.albedo.Texture = thumb;
                metallic.albedo.Color = Color.white;
                metallic.metallic.Glossiness = 0;
                metallic.metallic.Metallicity = 0;
                metallic.Update();
                metallic.UpdateProperties();
                newProjectionRenderer.Projection = metallic;
                newProjectionRenderer.UpdateProjection();

                projectionRenderer = newProjectionRenderer;
                // Each call creates a new renderer, so Add never meets a duplicate key.
                existedProjections.Add(newProjectionRenderer, Vector3.one);
                HttpServerManager.Instance.GetTexture(colorUrl, (texture) =>
                {
                    if (texture==null)
                    {
                        interactionEvents?.Invoke(InteractionEvent.EventType.Error, InteractionEvent.ErrorCode.DecalColorFailed);
                        return;
                    }
                    metallic.albedo.Texture = texture;
                    newProjectionRenderer.Projection = metallic;
                    newProjectionRenderer.UpdateProjection();
                    interactionEvents?.Invoke(InteractionEvent.EventType.DecalReady, InteractionEvent.ErrorCode.None);
                }, 3);
            }
        }

        /// <summary>
        /// Undoes the gray tint and drops the selection without moving or deleting the decal.
        /// </summary>
        public void CancelDecalSelect()
        {
            if (projectionRenderer != null)
            {
                Metallic decalMetallic = ((Metallic)projectionRenderer.Projection);
                decalMetallic.albedo.Color = Color.white;
                projectionRenderer.UpdateProjection();
                projectionRenderer = null;
            }
        }

        public void DeleteDecal()
        {
            if (projectionRenderer != null)
            {
                // The decal is removed from the dictionary before its object is destroyed, so
                // later presses no longer test it.
                existedProjections.Remove(projectionRenderer);
                Destroy(projectionRenderer.gameObject);
            }
            else
            {
                interactionEvents?.Invoke(InteractionEvent.EventType.Error, InteractionEvent.ErrorCode.NoSelectedDecal);
            }
        }

        public void DecalBigger()
        {
            if (projectionRenderer != null)
            {
                // All three axes grow, depth included. 1.2 becomes 1.32, and a following
                // DecalSmaller gives 1.188, so one step each way does not restore the size.
                projectionRenderer.transform.localScale = projectionRenderer.transform.localScale * 1.1f;
            }
            else
            {
                interactionEvents?.Invoke(InteractionEvent.EventType.Error, InteractionEvent.ErrorCode.NoSelectedDecal);
            }
        }

        public void DecalSmaller()
        {
            if (projectionRenderer != null)
            {
                projectionRenderer.transform.localScale = projectionRenderer.transform.localScale * 0.9f;
            }
            else
            {
                interactionEvents?.Invoke(InteractionEvent.EventType.Error, InteractionEvent.ErrorCode.NoSelectedDecal);
            }
        }

        #endregion

        #region 贴图操作接口

        /// <summary>
        /// 面料更改
        /// </summary>
        internal void ChangeFabric(string colorUrl, float width, float height, string normalUrl = null, Texture2D thumb=null)
        {
            // Needs a selection from a click or from ChangeAccessory.
            if (selectMaterials.Count == 0)
            {
                interactionEvents?.Invoke(InteractionEvent.EventType.Error, InteractionEvent.ErrorCode.NoSelectedMaterial);
                return;
            }
            // The textures arrive later and go to the parts selected now, not to a later selection.
            var fabricMaterials = new List<Material>(selectMaterials);
            var fabricMaterialDatas = new List<MaterialData>(selectMaterialDatas);
            // The thumbnail is shown at once with the final tiling, and the saved colors become
            // white so a tint restore keeps the fabric unshaded.
            if(thumb!=null) // 放大图
            {
                for (int i = 0; i < selectMaterials.Count; i++)
                {
                    selectMaterials[i].mainTexture = thumb;
                    selectMaterials[i].color = Color.white; 
                    selectOldColors[i] = Color.white;
                    // realuv divided by the fabric size gives the repeat count per axis. realuv
                    // (100,50) with width and height 25 tiles the image 4 times along U and 2
                    // along V.
                    selectMaterials[i].SetTextureScale("_MainTex", new Vector2(selectMaterialDatas[i].realuv.x / width, selectMaterialDatas[i].realuv.y / height));
                }
            }
            
            // The full texture is fetched whether or not a thumbnail was given, and it replaces
            // the thumbnail on the captured materials.
            HttpServerManager.Instance.GetTexture(colorUrl, (texture) =>
            {
                if (texture==null)
                {
                    interactionEvents.Invoke(InteractionEvent.EventType.Error, InteractionEvent.ErrorCode.FabricColorFailed);
                    return;
                }

                for (int i = 0; i < fabricMaterials.Count; i++)
                {
                    fabricMaterials[i].mainTexture = texture;
                    fabricMaterials[i].color = Color.white; 
                    fabricMaterials[i].SetTextureScale("_MainTex", new Vector2(fabricMaterialDatas[i].realuv.x / width, fabricMaterialDatas[i].realuv.y / height));
                }
                interactionEvents?.Invoke(InteractionEvent.EventType.FabricColorChanged, InteractionEvent.ErrorCode.None);
            }, 3);

            // The normal map is cleared on the current selection right away, before normalUrl is
            // checked. A fabric without a normal map therefore drops the previous fabric's
            // normals.
            for (int i = 0; i < selectMaterials.Count; i++)
                selectMaterials[i].SetTexture("_BumpMap", null);

            if (normalUrl != null && normalUrl != string.Empty)
            {
                HttpServerManager.Instance.GetTexture(normalUrl, (texture) =>
                {
                    // Unity's Object truth test treats both a null texture and a destroyed one as
                    // false.
                    if (!texture)
                    {
                        interactionEvents?.Invoke(InteractionEvent.EventType.Error, InteractionEvent.ErrorCode.FabricNormalFailed);
                        return;
                    }

                    for (int i = 0; i < fabricMaterials.Count; i++)
                    {
                        // Enabling the keyword switches the shader to its variant that samples
                        // _BumpMap.
                        fabricMaterials[i].EnableKeyword("_NORMALMAP");
                        fabricMaterials[i].SetTexture("_BumpMap", texture); 
                    }
                    interactionEvents?.Invoke(InteractionEvent.EventType.FabricNormalChanged, InteractionEvent.ErrorCode.None);
                },3);
            }
        }

        #endregion

        /// <summary>
        /// Flips each model object's active state on its own. Objects that start in different
        /// states swap states rather than all becoming visible or all becoming hidden.
        /// </summary>
        public void ShowOrHideModel()
        {
            if (productManager.modelMeshs.Count == 0)
            {
                interactionEvents?.Invoke(InteractionEvent.EventType.Error, InteractionEvent.ErrorCode.NoModelToHide);
                return;
            }
            foreach (string info in productManager.modelMeshs.Keys)
            {
                GameObject go = productManager.objFinder[productManager.modelMeshs[info]];
                go.SetActive(!go.activeSelf);
            }
        }
        
        /// <summary>
        /// Raycasts through every raycaster registered with the EventSystem at the given point. A
        /// result from any of them counts as being over an object.
        /// </summary>
        public bool IsPointerOverGameObject(Vector2 screenPosition)
        {
            PointerEventData eventDataCurrentPosition = new PointerEventData(EventSystem.current);
            eventDataCurrentPosition.position = screenPosition;
            List<RaycastResult> results = new List<RaycastResult>();
            EventSystem.current.RaycastAll(eventDataCurrentPosition, results);
            return results.Count > 0;
        }
    }
}
