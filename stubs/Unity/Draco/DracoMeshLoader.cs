// Stand-in for the Draco decoder package's DracoMeshLoader: hands the bytes to the npm package
// draco3d through `node` (found in a node_modules above the program or the working folder).
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

public class DracoMeshLoader
{
    const string Script = @"
const draco3d = require('draco3d');
const data = require('fs').readFileSync(process.argv[1]);
draco3d.createDecoderModule({}).then(d => {
  const buffer = new d.DecoderBuffer();
  buffer.Init(new Int8Array(data.buffer, data.byteOffset, data.length), data.length);
  const decoder = new d.Decoder();
  if (decoder.GetEncodedGeometryType(buffer) !== d.TRIANGULAR_MESH) throw new Error('not a Draco triangle mesh');
  const mesh = new d.Mesh();
  const status = decoder.DecodeBufferToMesh(buffer, mesh);
  if (!status.ok() || mesh.ptr === 0) throw new Error(status.error_msg());
  const attribute = type => {
    const id = decoder.GetAttributeId(mesh, d[type]);
    if (id < 0) return null;
    const values = new d.DracoFloat32Array();
    decoder.GetAttributeFloatForAllPoints(mesh, decoder.GetAttribute(mesh, id), values);
    const out = new Array(values.size());
    for (let i = 0; i < out.length; i++) out[i] = values.GetValue(i);
    return out;
  };
  const indices = new Array(mesh.num_faces() * 3), face = new d.DracoInt32Array();
  for (let f = 0; f < mesh.num_faces(); f++) {
    decoder.GetFaceFromMesh(mesh, f, face);
    for (let k = 0; k < 3; k++) indices[f * 3 + k] = face.GetValue(k);
  }
  process.stdout.write(JSON.stringify({ positions: attribute('POSITION'), normals: attribute('NORMAL'), uv: attribute('TEX_COORD'), indices }));
});
";

    class Decoded { public float[] positions, normals, uv; public int[] indices; }

    static string nodeModules;

    /// <summary>Fills the mesh with the decoded vertices, normals, uv and triangles; logs an error and leaves it when decoding fails.</summary>
    public void DecodeMesh(byte[] data, ref Mesh mesh)
    {
        string input = Path.GetTempFileName();
        try
        {
            File.WriteAllBytes(input, data);
            // The package's loader decodes in process through its native library. This stub
            // instead writes the bytes to a temporary file and runs `node` with the draco3d npm
            // package. It therefore needs node on the PATH and draco3d in a node_modules folder
            // above the program or the working folder; when neither is found, NODE_PATH is set to
            // an empty string.
            var start = new ProcessStartInfo("node") { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
            start.ArgumentList.Add("-e");
            start.ArgumentList.Add(Script);
            start.ArgumentList.Add(input);
            start.Environment["NODE_PATH"] = nodeModules ??= FindNodeModules();
            using var node = Process.Start(start);
            var error = node.StandardError.ReadToEndAsync();
            string output = node.StandardOutput.ReadToEnd();
            node.WaitForExit();
            if (node.ExitCode != 0)
            {
                UnityEngine.Debug.LogError("Draco decoding failed: " + error.Result);
                return;
            }
            var decoded = JsonConvert.DeserializeObject<Decoded>(output);
            mesh ??= new Mesh();
            mesh.vertices = Vectors(decoded.positions, 3).Select(v => new Vector3(v[0], v[1], v[2])).ToArray();
            if (decoded.normals != null) mesh.normals = Vectors(decoded.normals, 3).Select(v => new Vector3(v[0], v[1], v[2])).ToArray();
            if (decoded.uv != null) mesh.uv = Vectors(decoded.uv, 2).Select(v => new Vector2(v[0], v[1])).ToArray();
            mesh.triangles = decoded.indices;
        }
        finally { File.Delete(input); }
    }

    static float[][] Vectors(float[] values, int size) => values.Chunk(size).ToArray();

    static string FindNodeModules()
    {
        foreach (string from in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
            for (var dir = new DirectoryInfo(from); dir != null; dir = dir.Parent)
                if (Directory.Exists(Path.Combine(dir.FullName, "node_modules", "draco3d"))) return Path.Combine(dir.FullName, "node_modules");
        return "";
    }
}
