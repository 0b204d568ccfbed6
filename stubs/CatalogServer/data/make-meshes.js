// Stand-in for the catalogue back end's 3D assets: writes the mesh JSON and Draco buffers of
// product 706 into data/files/mesh/706/. Each material is one Draco-encoded sub-mesh whose byte
// range in the buffer the JSON gives. Run: node make-meshes.js (draco3d from the repository root).
'use strict';
const fs = require('fs');
const path = require('path');
const draco3d = require('draco3d');

// Garment-like boxes [x0, x1, y0, y1, z0, z1], y up; the whole product spans y -0.9..0.7.
const MESHES = {
  cloth: [
    { name: 'body', color: [0.25, 0.32, 0.55], uv: [90, 85], boxes: [[-0.45, 0.45, -0.45, 0.4, -0.25, 0.25]], mapDiffuse: 'knit-base.png' },
    { name: 'button band', group: 'BTN01', color: [0.85, 0.8, 0.6], uv: [95, 15], boxes: [[-0.47, 0.47, -0.6, -0.45, -0.27, 0.27]] },
  ],
  mannequin: [{ name: 'mannequin', color: [0.9, 0.8, 0.7], uv: [60, 160], boxes: [[-0.3, 0.3, -0.9, 0.7, -0.15, 0.15]] }],
  'collar-511': [{ name: 'round collar', color: [0.7, 0.7, 0.8], uv: [44, 8], boxes: [[-0.22, 0.22, 0.4, 0.48, -0.2, 0.2]] }],
  'collar-512': [
    { name: 'shirt collar', color: [0.7, 0.7, 0.8], uv: [50, 15], boxes: [[-0.25, 0.25, 0.4, 0.55, -0.21, 0.21]] },
    { name: 'collar button', group: 'BTN01', color: [0.85, 0.8, 0.6], uv: [6, 6], boxes: [[-0.03, 0.03, 0.44, 0.5, -0.23, 0.23]] },
  ],
  'sleeve-521': [{ name: 'short sleeve', color: [0.8, 0.7, 0.7], uv: [20, 30], boxes: [[0.45, 0.65, 0.1, 0.4, -0.12, 0.12], [-0.65, -0.45, 0.1, 0.4, -0.12, 0.12]] }],
  'sleeve-522': [{ name: 'long sleeve', color: [0.8, 0.7, 0.7], uv: [20, 90], boxes: [[0.45, 0.65, -0.5, 0.4, -0.12, 0.12], [-0.65, -0.45, -0.5, 0.4, -0.12, 0.12]] }],
  'sleeve-523': [{ name: 'cap sleeve', color: [0.8, 0.7, 0.7], uv: [10, 15], boxes: [[0.45, 0.55, 0.25, 0.4, -0.12, 0.12], [-0.55, -0.45, 0.25, 0.4, -0.12, 0.12]] }],
};

// Six quads per box, with normals and uvs.
function addBox(m, b) {
  for (let axis = 0; axis < 3; axis++) {
    for (let side = 0; side < 2; side++) {
      const u = (axis + 1) % 3, v = (axis + 2) % 3, normal = [0, 0, 0];
      normal[axis] = side ? 1 : -1;
      const base = m.pos.length / 3;
      [[0, 0], [1, 0], [1, 1], [0, 1]].forEach(([a, c]) => {
        const p = [0, 0, 0];
        p[axis] = b[axis * 2 + side]; p[u] = b[u * 2 + a]; p[v] = b[v * 2 + c];
        m.pos.push(...p); m.nrm.push(...normal); m.uv.push(a, c);
      });
      // (u x v) points along +axis: Unity's front faces, whose cross product points outwards.
      m.idx.push(...(side ? [0, 1, 2, 0, 2, 3] : [0, 2, 1, 0, 3, 2]).map(i => base + i));
    }
  }
}

function encode(enc, m) {
  const encoder = new enc.Encoder(), builder = new enc.MeshBuilder(), mesh = new enc.Mesh();
  const n = m.pos.length / 3;
  builder.AddFacesToMesh(mesh, m.idx.length / 3, new Uint32Array(m.idx));
  builder.AddFloatAttributeToMesh(mesh, enc.POSITION, n, 3, new Float32Array(m.pos));
  builder.AddFloatAttributeToMesh(mesh, enc.NORMAL, n, 3, new Float32Array(m.nrm));
  builder.AddFloatAttributeToMesh(mesh, enc.TEX_COORD, n, 2, new Float32Array(m.uv));
  encoder.SetEncodingMethod(enc.MESH_SEQUENTIAL_ENCODING);
  const out = new enc.DracoInt8Array();
  const length = encoder.EncodeMeshToDracoBuffer(mesh, out);
  if (length <= 0) throw new Error('Draco encoding failed');
  const bytes = Buffer.alloc(length);
  for (let i = 0; i < length; i++) bytes[i] = out.GetValue(i) & 0xff;
  [out, mesh, builder, encoder].forEach(o => enc.destroy(o));
  return bytes;
}

draco3d.createEncoderModule({}).then(enc => {
  const dir = path.join(__dirname, 'files', 'mesh', '706');
  fs.mkdirSync(dir, { recursive: true });
  for (const [file, parts] of Object.entries(MESHES)) {
    const buffers = [], materials = [];
    let offset = 0, faces = 0, vertices = 0;
    parts.forEach((part, i) => {
      const m = { pos: [], nrm: [], uv: [], idx: [] };
      part.boxes.forEach(b => addBox(m, b));
      const bytes = encode(enc, m);
      buffers.push(bytes);
      faces += m.idx.length / 3; vertices += m.pos.length / 3;
      const material = {
        DbgIndex: i, DbgName: part.name, groupName: part.group || '', colorDiffuse: part.color,
        realuvx: part.uv[0], realuvy: part.uv[1], fabricuvx: 30, fabricuvy: 30, opacity: 1,
        range: [offset, offset + bytes.length], isTransparent: false, roughness: 0.9, metalness: 0.05,
      };
      if (part.mapDiffuse) material.mapDiffuse = part.mapDiffuse;
      materials.push(material);
      offset += bytes.length;
    });
    fs.writeFileSync(path.join(dir, file + '.bin'), Buffer.concat(buffers));
    const json = { metadata: { faces, vertices, coVersion: 0 }, buffers: file + '.bin', materials };
    fs.writeFileSync(path.join(dir, file + '.json'), JSON.stringify(json, null, 1) + '\n');
  }
});
