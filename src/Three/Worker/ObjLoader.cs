/*
 * Builds renderable meshes from a downloaded binary buffer described by MeshData. Init must run
 * first to load the template materials and the alpha-write material. LoadObj downloads the buffer,
 * cuts one byte slice per material entry, optionally transforms it with DecodeCoData, decodes it
 * into a sub-mesh, and combines all slices into renderMesh.mesh with one sub-mesh per material
 * copy. Texture requests patch those material copies later in their own callbacks.
 * AddRenderMeshObj then attaches the mesh and rescales the shared parent from bounds accumulated
 * across every call on the same loader.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace CyneLor.Three.Worker
{
    /**
     * 3D模型加载类
     */
    public class ObjLoader
    {
        private const string TAG = "CyneLor.Three.Worker.ObjLoader";

        /// <summary>
        /// Init loads these templates from Resources, and they are copied with Instantiate before
        /// use, so one mesh's material edits never reach the templates or other meshes.
        /// </summary>
        private Material standardMaterial;
        private Material standardFadeMaterial;
        private Material basicMaterial;
        private Material basicTransparentMaterial;
        /// <summary>
        /// Union of the bounds of every mesh attached through this loader; AddRenderMeshObj grows
        /// it and derives the shared parent's scale and offset from it.
        /// </summary>
        private Bounds productBounds;

        /// <summary>
        /// Shared by all transparent diffuse textures; its _Opacity is set right before each Blit
        /// so each material uses its own opacity.
        /// </summary>
        private Material alphaWriteMat;

        /// <summary>
        /// While true, the next attached mesh replaces productBounds instead of being merged into
        /// it; Init resets productBounds but leaves this flag as it is.
        /// </summary>
        public bool isFirstBounds = true;
        /// <summary>
        /// Must run before LoadObj or LoadObjWithMat, since both instantiate the template materials
        /// and the transparent path blits with alphaWriteMat.
        /// </summary>
        public void Init()
        {
            productBounds = new Bounds();
            standardMaterial = Resources.Load("Materials/StandardMaterial", typeof(Material)) as Material;
            standardFadeMaterial = Resources.Load("Materials/StandardFadeMaterial", typeof(Material)) as Material;
            basicMaterial = Resources.Load("Materials/BasicMaterial", typeof(Material)) as Material;
            basicTransparentMaterial = Resources.Load("Materials/BasicTransparentMaterial", typeof(Material)) as Material;
            alphaWriteMat = new Material(Shader.Find("Hidden/AlphaWrite"));
        }
        /// <summary>
        /// 根据mesh模型的Url加载具体模型
        /// </summary>
        /// <param name="meshJsonData">mesh数据</param>
        public void LoadObj(Data.MeshData meshJsonData, Data.RenderMesh renderMesh, GameObject obj, Action<bool> callBack)
        {
            // srcUrlDir serves both as the stored source directory and as the prefix for the
            // buffer file and every texture file name.
            renderMesh.srcUrl = meshJsonData.srcUrlDir;
            string bufferUrl = meshJsonData.srcUrlDir + meshJsonData.srcName;
            string meshSaveName = Net.HttpServer.getSaveNameByUrl(bufferUrl);
            //将mesh文件下载到本地
            Net.HttpServerManager.Instance.DownloadFile(bufferUrl, meshSaveName, (data) => {
                // A null download reports failure at once, before any material or mesh is created.
                if (data == null)
                {
                    callBack?.Invoke(false);
                    return;
                }


                // There is one combine slot, material and material record per entry in materials,
                // so sub-mesh i is later drawn with material i.
                CombineInstance[] combineInstances = new CombineInstance[meshJsonData.materials.Count];
                renderMesh.materials = new Material[meshJsonData.materials.Count];
                renderMesh.materialDatas = new Data.MaterialData[meshJsonData.materials.Count];

                for (int i = 0; i < meshJsonData.materials.Count; i++)
                {
                    DracoMeshLoader meshLoader = new DracoMeshLoader();
                    Data.MaterialData materialJsonData = meshJsonData.materials[i];
                    Logger.debug(TAG, string.Format("Load mesh for index: {0} with material name: {1}", i, materialJsonData.name));
                    // material is declared inside the loop, so each texture callback below
                    // captures this iteration's material rather than the last one.
                    Material material = null;

                    // Non-cloth meshes pick the transparent template when the diffuse file name
                    // contains ".png"; cloth meshes use the standard template tinted with the
                    // material color.
                    if (!renderMesh.isCloth)
                    {
                        if (materialJsonData.mapDiffuse.IndexOf(".png") != -1)
                        {
                            material = UnityEngine.Object.Instantiate(basicTransparentMaterial);
                        }
                        else
                        {
                            material = UnityEngine.Object.Instantiate(basicMaterial);
                        }
                    }
                    else
                    {
                        material = UnityEngine.Object.Instantiate(standardMaterial);
                        material.color = new Color(materialJsonData.color.x, materialJsonData.color.y, materialJsonData.color.z);
                    }

                    // Roughness is inverted into smoothness, e.g. roughness 0.3 gives _Glossiness
                    // 0.7.
                    material.SetFloat("_Glossiness", 1 - materialJsonData.roughness);
                    material.SetFloat("_Metallic", materialJsonData.metalness);

                    renderMesh.materials[i] = material;
                    renderMesh.materialDatas[i] = materialJsonData;

          
                    //加载漫反射贴图
                    if (materialJsonData.mapDiffuse != string.Empty)
                    {
                        string diffuseMapUrl = meshJsonData.srcUrlDir + materialJsonData.mapDiffuse;
                        // Texture requests run separately from mesh decoding, and callBack(true)
                        // at the end does not wait for them, so textures can land on a mesh that
                        // is already attached.
                        Net.HttpServerManager.Instance.GetTexture(diffuseMapUrl, (texture) => {
                            if (texture == null)
                            {
                                return;
                            }

                            // A png diffuse switches this material copy to alpha blending with
                            // depth writes off, drawn in Unity's Transparent queue, so surfaces
                            // behind it stay visible.
                            if (diffuseMapUrl.EndsWith("png"))
                            {
                                //modify the shader rendering mode to fade
                                material.SetFloat("_Mode", 2);
                                material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
                                material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                                material.SetInt("_ZWrite", 0);
                                material.DisableKeyword("_ALPHATEST_ON");
                                material.EnableKeyword("_ALPHABLEND_ON");
                                material.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                                material.renderQueue = 3000;
                            }


                            if (material == null)
                            {
                                return;
                            }
                        
                            // For transparent materials the texture goes through pass 1 of
                            // alphaWriteMat with the material's opacity into a temporary linear
                            // render target, then is read back into a new mip-mapped ARGB32
                            // texture that becomes the main texture.
                            if (materialJsonData.isTransparent)
                            {

                            
                                Texture2D tex2D =
                                    new Texture2D(texture.width, texture.height, TextureFormat.ARGB32, true);

                                RenderTexture renderTexture = RenderTexture.GetTemporary(texture.width,
                                    texture.height, 0, RenderTextureFormat.Default,
                                    RenderTextureReadWrite.Linear);

                                this.alphaWriteMat.SetFloat("_Opacity", materialJsonData.opacity);
                                Graphics.Blit(texture, renderTexture, alphaWriteMat, 1);
                                // ReadPixels reads from RenderTexture.active, so the target must
                                // be made active first, and Apply uploads the pixels before the
                                // temporary target is released.
                                RenderTexture.active = renderTexture;
                                tex2D.ReadPixels(new Rect(0, 0, texture.width, texture.height), 0, 0);
                                tex2D.Apply();
                                RenderTexture.ReleaseTemporary(renderTexture);
                                material.mainTexture = tex2D;
                            }
                            else
                            {
                                material.mainTexture = texture;
                            }
                       

                            // Cloth materials get the color again here; for non-cloth materials
                            // this is the only place the color is set, and only after a diffuse
                            // texture arrives.
                            material.color = new Color(materialJsonData.color.x, materialJsonData.color.y, materialJsonData.color.z);
                        
                            // Tiling is real size over fabric size per axis, e.g. realuv (2, 1)
                            // and fabricuv (0.5, 0.5) give a scale of (4, 2).
                            material.SetTextureScale("_MainTex", new Vector2(materialJsonData.realuv.x / materialJsonData.fabricuv.x, materialJsonData.realuv.y / materialJsonData.fabricuv.y));

                        }, 3);
                    }


                    if (materialJsonData.mapNormal != string.Empty)
                    {
                        string mapNormalUrl = meshJsonData.srcUrlDir + materialJsonData.mapNormal;
                        Net.HttpServerManager.Instance.GetTexture(mapNormalUrl, (texture) => {
                            if (material == null)
                            {
                                return;
                            }
                            // The normal map fills the Standard shader's _BumpMap slot, which only
                            // takes effect with _NORMALMAP enabled.
                            material.EnableKeyword("_NORMALMAP");
                            material.SetTexture("_BumpMap", texture);
                        }, 0);
                    }


                    if (materialJsonData.mapOriginNormal != string.Empty)
                    {
                        string mapDetailNormalUrl = meshJsonData.srcUrlDir + materialJsonData.mapOriginNormal;
                        Net.HttpServerManager.Instance.GetTexture(mapDetailNormalUrl, (texture) => {
                            if (texture == null)
                            {
                                return;
                            }
                            if (material == null)
                            {
                                return;
                            }
                            // The origin normal map goes into the detail normal slot, which also
                            // needs _DETAIL_MULX2, the keyword that turns on the Standard shader's
                            // detail maps.
                            material.EnableKeyword("_NORMALMAP");
                            material.EnableKeyword("_DETAIL_MULX2");
                            material.SetTexture("_DetailNormalMap", texture);
                        }, 0);
                    }



                    if (materialJsonData.mapLight != string.Empty)
                    {
                        string mapDetailUrl = meshJsonData.srcUrlDir + materialJsonData.mapLight;
                        Net.HttpServerManager.Instance.GetTexture(mapDetailUrl, (texture) => {
                            if (texture == null)
                            {
                                return;
                            }
                            if (material == null)
                            {
                                return;
                            }
                            // The light map is fed through the detail albedo slot under the same
                            // detail keyword.
                            material.EnableKeyword("_DETAIL_MULX2");
                            material.SetTexture("_DetailAlbedoMap", texture);
                        }, 3);
                    }

                    // range holds a start and an end offset into the downloaded buffer, end
                    // exclusive, e.g. [100, 350] copies 250 bytes starting at offset 100.
                    int meshLength = materialJsonData.range[1] - materialJsonData.range[0];
                    // A negative start, an end before the start or an end past the buffer reports
                    // failure and abandons the remaining materials; texture requests already
                    // started for earlier materials still run, and nothing is attached to obj.
                    if (materialJsonData.range[0] < 0 || materialJsonData.range[1] < materialJsonData.range[0] || materialJsonData.range[1] > data.Length)
                    {
                        Logger.debug(TAG, string.Format("Error need len  {0}data len {1},{2},{3}  url ={4}", meshLength, data.Length, materialJsonData.range[0], materialJsonData.range[1], bufferUrl));
                        callBack?.Invoke(false);
                        return;
                    }
                    byte[] meshData = new byte[meshLength];
                    Array.Copy(data, materialJsonData.range[0], meshData, 0, meshLength);

                    Mesh subMesh = new Mesh();

                    // Only a coVersion of 100 has its slice transformed in place by DecodeCoData
                    // before it is decoded.
                    if (meshJsonData.coVersion == 100)
                    {
                        DecodeCoData(meshData);
                    }

                    // A fresh meshLoader decodes each slice into its own sub-mesh, and the
                    // identity matrix keeps it in the buffer's coordinate space when combined.
                    meshLoader.DecodeMesh(meshData, ref subMesh);
                    combineInstances[i].mesh = subMesh;
                    combineInstances[i].transform = Matrix4x4.identity;
                }
                // Passing false for mergeSubMeshes keeps one sub-mesh per material so the
                // materials array lines up; the temporary sub-meshes are destroyed after their
                // data is copied into renderMesh.mesh.
                renderMesh.mesh.CombineMeshes(combineInstances, false, true);
                foreach (CombineInstance combineInstance in combineInstances)
                    UnityEngine.Object.Destroy(combineInstance.mesh);

                this.AddRenderMeshObj(obj, renderMesh);

                if (callBack != null)
                {
                    callBack(true);
                }
                }, 0);
        }
        /// <summary>
        /// Same download, slicing, decoding and combining as LoadObj, but every material takes its
        /// properties from mat and only the light map is requested; diffuse, normal and origin
        /// normal maps are not loaded.
        /// </summary>
        public void LoadObjWithMat(Data.MeshData meshJsonData, Data.RenderMesh renderMesh, GameObject obj, Material mat, Action<bool> callBack)
        {
            renderMesh.srcUrl = meshJsonData.srcUrlDir;
            string bufferUrl = meshJsonData.srcUrlDir + meshJsonData.srcName;
            string meshSaveName = Net.HttpServer.getSaveNameByUrl(bufferUrl);
            //将mesh文件下载到本地
            Net.HttpServerManager.Instance.DownloadFile(bufferUrl, meshSaveName, (data) => {
                if (data == null)
                {
                    callBack?.Invoke(false);
                    return;
                }


                CombineInstance[] combineInstances = new CombineInstance[meshJsonData.materials.Count];
                renderMesh.materials = new Material[meshJsonData.materials.Count];
                renderMesh.materialDatas = new Data.MaterialData[meshJsonData.materials.Count];

                for (int i = 0; i < meshJsonData.materials.Count; i++)
                {
                    DracoMeshLoader meshLoader = new DracoMeshLoader();
                    Data.MaterialData materialJsonData = meshJsonData.materials[i];
                    Logger.debug(TAG, string.Format("Load mesh for index: {0} with material name: {1}", i, materialJsonData.name));
                    Material material = null;

                    if (!renderMesh.isCloth)
                    {
                        if (materialJsonData.mapDiffuse.IndexOf(".png") != -1)
                        {
                            material = UnityEngine.Object.Instantiate(basicTransparentMaterial);
                        }
                        else
                        {
                            material = UnityEngine.Object.Instantiate(basicMaterial);
                        }
                    }
                    else
                    {
                        material = UnityEngine.Object.Instantiate(standardMaterial);
                        material.color = new Color(materialJsonData.color.x, materialJsonData.color.y, materialJsonData.color.z);
                    }

                    material.SetFloat("_Glossiness", 1 - materialJsonData.roughness);
                    material.SetFloat("_Metallic", materialJsonData.metalness);

                    renderMesh.materials[i] = material;
                    renderMesh.materialDatas[i] = materialJsonData;

                    // Properties copied from mat override the gloss, metallic and color set above
                    // wherever mat defines them; the detail albedo slot is then cleared so it
                    // holds only this mesh's own light map, if one arrives.
                    material.CopyPropertiesFromMaterial(mat);
                    material.SetTexture("_DetailAlbedoMap", null);

                         
                    if (materialJsonData.mapLight != string.Empty)
                    {
                        string mapDetailUrl = meshJsonData.srcUrlDir + materialJsonData.mapLight;
                        Net.HttpServerManager.Instance.GetTexture(mapDetailUrl, (texture) => {
                            if (texture == null)
                            {
                                return;
                            }
                            if (material == null)
                            {
                                return;
                            }
                            material.EnableKeyword("_DETAIL_MULX2");
                            material.SetTexture("_DetailAlbedoMap", texture);
                        }, 3);
                    }

                    int meshLength = materialJsonData.range[1] - materialJsonData.range[0];
                    if (materialJsonData.range[0] < 0 || materialJsonData.range[1] < materialJsonData.range[0] || materialJsonData.range[1] > data.Length)
                    {
                        Logger.debug(TAG, string.Format("Error need len  {0}data len {1},{2},{3}  url ={4}", meshLength, data.Length, materialJsonData.range[0], materialJsonData.range[1], bufferUrl));
                        callBack?.Invoke(false);
                        return;
                    }
                    byte[] meshData = new byte[meshLength];
                    Array.Copy(data, materialJsonData.range[0], meshData, 0, meshLength);

                    Mesh subMesh = new Mesh();

                    if (meshJsonData.coVersion == 100)
                    {
                        DecodeCoData(meshData);
                    }

                    meshLoader.DecodeMesh(meshData, ref subMesh);
                    combineInstances[i].mesh = subMesh;
                    combineInstances[i].transform = Matrix4x4.identity;
                }
                renderMesh.mesh.CombineMeshes(combineInstances, false, true);
                foreach (CombineInstance combineInstance in combineInstances)
                    UnityEngine.Object.Destroy(combineInstance.mesh);
                this.AddRenderMeshObj(obj, renderMesh);

                if (callBack != null)
                {
                    callBack(true);
                }
            }, 0);
        }
        /// <summary>
        /// Transforms the buffer in place in two passes. First, XOR swaps exchange each byte of the
        /// first half with the byte at the same position in the second half. Second, each pair (a,
        /// b) becomes (b, a XOR b). E.g. [1, 2, 3, 4] becomes [3, 4, 1, 2], then [4, 7, 2, 3]. The
        /// last byte of an odd-length buffer is left unchanged by both passes.
        /// </summary>
        private void DecodeCoData(Byte[] dest)
        {
            for (int i = dest.Length / 2, j = 0; j < i; j++)
            {
                dest[j] ^= dest[j + i];
                dest[j + i] ^= dest[j];
                dest[j] ^= dest[j + i];
            }

            for (int i = 0; i + 1 < dest.Length; i += 2)
            {
                dest[i + 1] ^= dest[i];
                dest[i] ^= dest[i + 1];
            }


        }

        /// <summary>
        /// Resets obj's local transform, adds MeshFilter, MeshCollider and MeshRenderer, and grows
        /// productBounds with this mesh. obj must have a parent, since that parent is moved and
        /// scaled so the whole product's largest dimension spans 0.1 units with its bounds center
        /// at the origin of the parent's own parent.
        /// </summary>
        private void AddRenderMeshObj(GameObject obj, Data.RenderMesh renderMesh)
        {
            obj.transform.localPosition = Vector3.zero;
            obj.transform.localScale = Vector3.one;
            obj.transform.localRotation = Quaternion.identity;

            MeshFilter filter = obj.AddComponent<MeshFilter>();
            filter.mesh = renderMesh.mesh;

            obj.AddComponent<MeshCollider>();

            MeshRenderer renderer = obj.AddComponent<MeshRenderer>();
            renderer.materials = renderMesh.materials;

            renderMesh.mesh.RecalculateBounds();
            if (isFirstBounds)
            {
                isFirstBounds = false;
                productBounds = renderMesh.mesh.bounds;
            }
            else
            {
                productBounds.Encapsulate(renderMesh.mesh.bounds);
            }

            // E.g. bounds of size (2, 0.5, 1) centered at (1, 0, 0) give a scale of 0.05 and a
            // parent position of (-0.05, 0, 0); every later mesh recomputes both from the grown
            // bounds.
            float scale = 0.1f / Math.Max(productBounds.size.x, Math.Max(productBounds.size.y, productBounds.size.z));
            Vector3 pos = new Vector3(productBounds.center.x, productBounds.center.y, productBounds.center.z);

            obj.transform.parent.localPosition = -pos * scale;
            obj.transform.parent.localScale = new Vector3(scale, scale, scale);
        }

    }
}
