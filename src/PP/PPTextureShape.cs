/*
 * Samples a texture on a grid of XGranularity by YGranularity cells and keeps every cell whose
 * alpha exceeds AlphaThreshold as an emit point, sorted from darkest to brightest by grayscale.
 * GetEmitPos maps a chosen cell onto the local rectangle spanned by the BoxCollider's size and
 * returns it in world space. Initialize needs a readable texture; it deactivates the object,
 * rebuilds the points and stores the PhantomParticle.
 */
using UnityEngine;
using System.Collections.Generic;

namespace PP {
    public class PPTextureShape : MonoBehaviour {
        public bool IsTexReadable = true;

        public Texture2D Tex;
        public float AlphaThreshold = 0.1f;
        public int XGranularity = 25;
        public int YGranularity = 25;
        public bool ShowGizmos = true;
        public List<EmitPoint> EmitPoints = new List<EmitPoint>();        

        protected MeshRenderer _renderer;
        protected BoxCollider _box;        
        protected PhantomParticle _pp;        
        
        public PhantomParticle PP {
            get {
                return _pp;
            }
        }

        public BoxCollider Box {
            get {
                // When no BoxCollider exists, adds one as a disabled trigger; only its size is
                // used here.
                if(_box == null) {
                    _box = this.GetComponent<BoxCollider>();
                    if(_box == null) {
                        _box = this.gameObject.AddComponent<BoxCollider>();
                        _box.isTrigger = true;
                        _box.enabled = false;
                    }
                }
                return _box;
            }
        }

        public MeshRenderer Renderer {
            get {
                if(_renderer == null) {
                    _renderer = this.GetComponent<MeshRenderer>();
                }
                return _renderer;
            }
        }


        public class EmitPoint {
            public int X;
            public int Y;
            public Color Color;
            public EmitPoint(int x, int y, Color c) {
                this.X = x;
                this.Y = y;
                this.Color = c;
            }
        }

        public void Initialize(PhantomParticle pp = null) {
            // Does nothing without a readable texture, leaving EmitPoints as they were.
            if(Tex == null || !IsTexReadable) {
                return;
            }
            this.gameObject.SetActive(false);            

            ResetEmitPoints();

            _pp = pp;
             
        }

        public void ResetEmitPoints() {
            EmitPoints.Clear();
            for(int x = 0; x < XGranularity; x++) {
                for(int y = 0; y < YGranularity; y++) {
                    // Integer cell-to-pixel mapping; for a 100-pixel-wide texture and 25 cells,
                    // cell 3 samples pixel 12.
                    int scaleX = x * Tex.width / XGranularity;
                    int scaleY = y * Tex.height / YGranularity;

                    Color c = Tex.GetPixel(scaleX, scaleY);
                    if(c.a > AlphaThreshold) {
                        EmitPoints.Add(new EmitPoint(x, y, c));
                    }
                }
            }

            //Sort by luminosity, i.e. grayscale
            EmitPoints.Sort((EmitPoint p1, EmitPoint p2) => {
                // Ascending grayscale, so low indices are darker cells.
                return p1.Color.grayscale.CompareTo(p2.Color.grayscale);
            });
        }

        public void ResetMaterial() {
            // Creates a new material on every call and assigns it as the shared material.
            Renderer.sharedMaterial = new Material(Shader.Find("UI/Unlit/Transparent"));
            Renderer.sharedMaterial.SetTexture("_MainTex", Tex);
        }

        public Vector3 GetEmitPos(int index = -1) {
            // Without emit points the object's own position is returned.
            if(EmitPoints.Count == 0) {
                return transform.position;
            }
            if(index == -1) {
                index = Random.Range(0, EmitPoints.Count);
            }
            // Indices past the end wrap; with 10 points, index 23 becomes 3.
            if(index > EmitPoints.Count - 1) {
                index = index % EmitPoints.Count;
            }
            EmitPoint point = EmitPoints[index];
            // Cell 0 maps to the box's left edge; with box width 2 and 25 cells, cell 24 maps to
            // -1 + 0.08 * 24 = 0.92.
            float px = -Box.size.x * 0.5f + Box.size.x / XGranularity * point.X;
            float py = -Box.size.y * 0.5f + Box.size.y / YGranularity * point.Y;

            Vector3 pos = new Vector3(px, py, 0);
            return transform.TransformPoint(pos);
        }

    }
}
