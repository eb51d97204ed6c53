// Stand-in for UnityEngine.Renderer, MeshRenderer, SkinnedMeshRenderer and MeshFilter (Unity engine): they hold
// what they were given (materials, mesh, sorting, shadows) and draw nothing.
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] Material[] _shared = new Material[0];
        [System.NonSerialized] bool _instanced;

        public bool enabled = true;
        public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;
        public bool receiveShadows = true;
        public string sortingLayerName = "Default";
        public int sortingOrder;

        public Material sharedMaterial
        {
            get { return _shared.Length > 0 ? _shared[0] : null; }
            set
            {
                if (_shared.Length == 0) _shared = new Material[1];
                _shared[0] = value; _instanced = false;
            }
        }

        // Like Unity: the first read of material/materials gives this renderer its own copies of the materials it was given
        // (a material set here is not yet this renderer's own copy).
        public Material material
        {
            get { Instance(); return sharedMaterial; }
            set { sharedMaterial = value; }
        }

        public Material[] materials
        {
            get { Instance(); return (Material[])_shared.Clone(); }
            set { _shared = value == null ? new Material[0] : (Material[])value.Clone(); _instanced = false; }
        }

        void Instance()
        {
            if (_instanced) return;
            if (_shared.Length == 0) _shared = new Material[] { new Material(Shader.Find("Standard")) };
            for (int i = 0; i < _shared.Length; i++)
                if (_shared[i] != null) _shared[i] = new Material(_shared[i]) { name = _shared[i].name + " (Instance)" };
            _instanced = true;
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;

        public void BakeMesh(Mesh mesh)
        {
            if (sharedMesh != null) mesh.CopyFrom(sharedMesh); else mesh.Clear();
        }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }
}
