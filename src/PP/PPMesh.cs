/*
 * Keeps CPU-side vertex, normal, UV, colour, index and optional tangent arrays for one material,
 * and copies them into a Unity Mesh on each Update. Callers reserve ranges through GetVertices and
 * write into the shared arrays. The arrays grow in blocks of BlockSize and do not shrink. Change
 * flags limit which channels are re-uploaded, though vertices are always sent. On DevMobile or
 * with ForceUseMeshObject the mesh lives on its own GameObject; otherwise Update draws it with
 * Graphics.DrawMesh. Initialize must run before GetVertices, because the arrays are null until
 * then.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace PP {
	public class PPMesh {

		public Vector3[] Vertices;
		public Vector3[] Normals;
		public Vector4[] Tangents;
		public int[] Indices;
		public Vector2[] UVs;
		public Color[] Colors;

		public bool IndiceChanged;
		public bool ColorChanged;
		public bool UVChanged;
		public bool VertChanged;
		public bool NormalChanged;
		public bool TangentsChanged;
		protected bool _vertCountChanged;

		protected Mesh _mesh;
		public Material _material;

		protected int _meshLayer;

		/// <summary>
		/// A reserved slice of the shared arrays, given as start and count for vertices and
		/// indices.
		/// </summary>
		public class VertexSegment {
			public int VertStart;
			public int IndexStart;
			public int VertCount;
			public int IndexCount;
			public PPMesh Pool;
			public VertexSegment(int start, int count, int istart, int icount, PPMesh pool) {
				VertStart = start;
				VertCount = count;
				IndexCount = icount;
				IndexStart = istart;
				Pool = pool;
			}

			public void ClearIndices() {
				for (int i = IndexStart; i < IndexStart + IndexCount; i++) {
					// Setting all indices to 0 collapses the segment's triangles onto one vertex,
					// so they have zero area and draw nothing.
					Pool.Indices[i] = 0;
				}
				Pool.IndiceChanged = true;
			}
		}

		protected int _vertexTotal;
		protected int _vertexUsed;

		public const int BlockSize = 108;
		protected int _indexTotal;
		protected int _indexUsed;

		protected PPLayer _layer;
		protected PhantomParticle _pp;

		protected MeshFilter _meshFilter;

		protected List<VertexSegment> SegmentList = new List<VertexSegment>();
		protected bool _firstUpdate = true;

		protected bool _useAdvanceShader;
		protected float _elapsedTime;

		public PPMesh(Material material, int meshLayer, PhantomParticle pp, PPLayer layer = null) {
			this._vertexTotal = this._vertexUsed = 0;
			this._vertCountChanged = false;
			// The material is copied so the renderQueue changes below affect only this mesh.
			this._material = GameObject.Instantiate<Material>(material);
			this._meshLayer = meshLayer;
			if (PPEnv.Env == PPEnv.EEnv.DevMobile || PPCONST.ForceUseMeshObject) {
				this.CreateMeshObj(pp, material);
			} else {
				this._mesh = new Mesh();
			}
			this.IndiceChanged = this.ColorChanged = this.UVChanged = this.VertChanged = this.NormalChanged = this.TangentsChanged = true;
			this._pp = pp;
			this._layer = layer;
			// Only shaders whose name contains "PP/ADV" get tangent arrays and tangent uploads.
			this._useAdvanceShader = material.shader.name.Contains("PP/ADV");
			this._material.renderQueue = this._material.shader.renderQueue;
			// Draw order is the shader's queue plus the layer's Depth, or just the shader's queue
			// when there is no layer.
			this._material.renderQueue += layer != null ? layer.Depth : 0;
		}

		public bool UseAdvanceShader {
			get {
				return this._useAdvanceShader;
			}
		}

		public Mesh MyMesh {
			get {
				if(PPEnv.Env == PPEnv.EEnv.DevMobile || PPCONST.ForceUseMeshObject) {
					// Returns null once the mesh GameObject has been destroyed; Update checks for
					// this.
					if(this._meshFilter == null || this._meshFilter.gameObject == null) {
						return null;
					}
					return this._meshFilter.sharedMesh;
				} else {
					return this._mesh;
				}
			}
		}

		public void Destroy() {
			if(PPEnv.Env == PPEnv.EEnv.DevMobile || PPCONST.ForceUseMeshObject) {
				if(this._meshFilter == null || this._meshFilter.gameObject == null) {
					return;
				}
				UnityEngine.Object.Destroy(this._material);
				UnityEngine.Object.Destroy(this._meshFilter.sharedMesh);
				UnityEngine.Object.Destroy(this._meshFilter.gameObject);
			} else {
				// The DrawMesh path owns a bare Mesh, which is destroyed immediately along with
				// the material copy.
				UnityEngine.Object.DestroyImmediate(this._mesh);
				UnityEngine.Object.DestroyImmediate(this._material);
			}
		}

		private void CreateMeshObj(PhantomParticle pp, Material material) {
			GameObject gameObject = new GameObject("_PhantomParticleMesh:" + pp.name + "|material:" + material.name);
			gameObject.layer = pp.gameObject.layer;
			gameObject.AddComponent<MeshFilter>();
			gameObject.AddComponent<MeshRenderer>();
			// The object sits at the origin with no rotation and a scale of pp.Scale. This matches
			// the matrix used by the DrawMesh path, so vertices mean the same thing in both modes.
			gameObject.transform.position = Vector3.zero;
			gameObject.transform.rotation = Quaternion.identity;
			gameObject.transform.localScale = Vector3.one * pp.Scale;
			this._meshFilter = (MeshFilter)gameObject.GetComponent(typeof(MeshFilter));
			MeshRenderer meshRenderer = (MeshRenderer)gameObject.GetComponent(typeof(MeshRenderer));
			meshRenderer.shadowCastingMode = ShadowCastingMode.Off;
			meshRenderer.receiveShadows = false;
			meshRenderer.GetComponent<Renderer>().sharedMaterial = this._material;
			meshRenderer.sortingLayerName = pp.SortingLayerName;
			meshRenderer.sortingOrder = pp.SortingOrder;
			this._meshFilter.sharedMesh = new Mesh();
		}

		public void Clear() {
			this.MyMesh.Clear();
		}

		public void InitializeNoRebuid() {
			// Resets the used counts but keeps the arrays, so later reservations reuse the
			// existing capacity.
			this._vertexUsed = this._indexUsed = 0;
		}

		public void Initialize() {
			// Starts with room for one quad: 4 vertices and 6 indices.
			this.Vertices = new Vector3[4];
			this.UVs = new Vector2[4];
			this.Colors = new Color[4];
			this.Indices = new int[6];
			this.Normals = new Vector3[4];
			this._vertexTotal = 4;
			this._indexTotal = 6;
			this._vertexUsed = this._indexUsed = 0;
			this._vertCountChanged = this.IndiceChanged = this.ColorChanged = this.UVChanged = this.VertChanged = this.NormalChanged = this.TangentsChanged = true;
			if (this.UseAdvanceShader) {
				this.Tangents = new Vector4[4];
			}
			this._firstUpdate = true;
			this._elapsedTime = 0f;
		}

		public VertexSegment GetVertices(int vcount, int icount) {
			int vertGrow = 0;
			int indexGrow = 0;
			if (this._vertexUsed + vcount > this._vertexTotal) {
				// Growth depends on the request size. For example, vcount 4 grows by 108 and
				// vcount 216 grows by 324. Growth is always larger than the request, so the new
				// range fits.
				vertGrow = (vcount / BlockSize + 1) * BlockSize;
			}
			if (this._indexUsed + icount > this._indexTotal) {
				indexGrow = (icount / BlockSize + 1) * BlockSize;
			}
			this._vertexUsed += vcount;
			this._indexUsed += icount;
			if (vertGrow != 0 || indexGrow != 0) {
				this.EnlargeArrays(vertGrow, indexGrow);
				this._vertexTotal += vertGrow;
				this._indexTotal += indexGrow;
			}
			// The segment starts where usage stood before this request.
			return new VertexSegment(this._vertexUsed - vcount, vcount, this._indexUsed - icount, icount, this);
		}

		public void EnlargeArrays(int count, int icount) {
			Vector3[] vertices = this.Vertices;
			this.Vertices = new Vector3[this.Vertices.Length + count];
			vertices.CopyTo(this.Vertices, 0);
			Vector3[] normals = this.Normals;
			this.Normals = new Vector3[this.Normals.Length + count];
			normals.CopyTo(this.Normals, 0);

			if(this.UseAdvanceShader) {
				Vector4[] tangents = this.Tangents;
				this.Tangents = new Vector4[this.Tangents.Length + count];
				tangents.CopyTo(this.Tangents, 0);
			}

			Vector2[] uvs = this.UVs;
			this.UVs = new Vector2[this.UVs.Length + count];
			uvs.CopyTo(this.UVs, 0);
			Color[] colors = this.Colors;
			this.Colors = new Color[this.Colors.Length + count];
			colors.CopyTo(this.Colors, 0);
			int[] indices = this.Indices;
			this.Indices = new int[this.Indices.Length + icount];
			indices.CopyTo(this.Indices, 0);
			// Sets every flag, including _vertCountChanged, so Update clears the mesh before
			// uploading the larger arrays.
			this._vertCountChanged = true;
			this.IndiceChanged = true;
			this.ColorChanged = true;
			this.UVChanged = true;
			this.VertChanged = true;
			this.TangentsChanged = true;
			this.NormalChanged = true;
		}

		public void Update() {
			if(this.MyMesh == null) {
				Debug.LogWarning("mesh is destroyed;");
				return;
			}

			// While _firstUpdate is set, bounds are recalculated on every call. Otherwise they are
			// recalculated only after more than 0.3 s of accumulated frame time.
			if (this._firstUpdate) {
				this.MyMesh.RecalculateBounds();
			} else {
				this._elapsedTime += Time.deltaTime;
				if (0.3f < this._elapsedTime) {
					this.MyMesh.RecalculateBounds();
					this._elapsedTime = 0f;
				}
			}
			if (this._vertCountChanged) {
				// Clearing first avoids assigning a vertex array whose size does not match the
				// existing triangle indices.
				this.MyMesh.Clear();
			}
			this.MyMesh.MarkDynamic();
			this.MyMesh.vertices = this.Vertices;
			if (this.UVChanged) {
				this.MyMesh.uv = this.UVs;
			}
			if (this.ColorChanged) {
				this.MyMesh.colors = this.Colors;
			}
			if (this.IndiceChanged) {
				this.MyMesh.triangles = this.Indices;
			}
			if (this.NormalChanged) {
				this.MyMesh.normals = this.Normals;
			}
			if(this.UseAdvanceShader && this.TangentsChanged) {
				this.MyMesh.tangents = this.Tangents;
			}
			this._vertCountChanged = false;
			this.IndiceChanged = false;
			this.ColorChanged = false;
			this.UVChanged = false;
			this.VertChanged = false;
			this.TangentsChanged = false;
			this.NormalChanged = false;

			if(PPEnv.Env != PPEnv.EEnv.DevMobile && PPCONST.ForceUseMeshObject == false) {
				Matrix4x4 mat = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, Vector3.one * this._pp.Scale);
				// Drawn with the same scale as the mesh object path, with shadow casting and
				// receiving both off.
				Graphics.DrawMesh(this._mesh, mat, this._material, this._meshLayer, null, 0, null, false, false);
			}
		}
	}
}
