/*
 * Static helpers for particle layers: an editor-update check, an estimate of the vertex count a
 * layer needs, a check that required renderer parameters are set, and a bitmask-to-modifier
 * switch.
 */
using UnityEngine;

namespace PP
{
    public static class PPTools
    {
        /// <summary>
        /// Returns false for every object; obj is not read.
        /// </summary>
        public static bool CanUpdateInEditor(GameObject obj)
        {
            return false;
        }

        /// <summary>
        /// Multiplies the vertices used by one particle of the layer's renderer type by
        /// MaxParticles. For example, Sprite with 100 particles gives 400, and Cone with
        /// ConeSegment 8 and 10 particles gives (8+1)*2*10 = 180. A CustomMesh layer without a mesh
        /// adds nothing, and so does a renderer type not listed here.
        /// </summary>
        public static int CalculateVertsNeeded(PPLayer layer)
        {
            int myVerts = 0;

            if (layer.RendererData.Type == PPRendererData.EType.Sprite)
                myVerts += 4 * layer.EmitterData.MaxParticles;
            else if (layer.RendererData.Type == PPRendererData.EType.Cone)
                myVerts += (layer.RendererData.ConeSegment + 1) * 2 * layer.EmitterData.MaxParticles;
            else if (layer.RendererData.Type == PPRendererData.EType.CustomMesh)
            {
                if (layer.RendererData.CustomMesh != null)
                    myVerts += layer.RendererData.CustomMesh.vertices.Length * layer.EmitterData.MaxParticles;
            }
            else if (layer.RendererData.Type == PPRendererData.EType.RibbonTrail)
                myVerts += layer.RendererData.RibbonTrailMaxElement * 2 * layer.EmitterData.MaxParticles;
            else if (layer.RendererData.Type == PPRendererData.EType.Rope)
            {
                myVerts += layer.RendererData.RopeElementCount * 3 * layer.EmitterData.MaxParticles;
            }
            else if (layer.RendererData.Type == PPRendererData.EType.ShrinkTrail)
            {
                myVerts += layer.RendererData.ShrinkTrailGranularity * 2 * layer.EmitterData.MaxParticles;
            }

            // Each sub-emitter layer's own total is counted once per parent particle and recurses
            // through nested sub-emitters. A parent with 10 particles and a birth sub-emitter
            // needing 400 adds 4000.
            if(layer.SubEmitterData.UseSubEmitters && layer.SubEmitterData.BirthEmitter != null)
            {
                var list = layer.SubEmitterData.BirthEmitter.GetMyLayers();
                for (int i = 0; i < list.Count; i++)
                    myVerts += CalculateVertsNeeded(list[i]) * layer.EmitterData.MaxParticles;
            }
            if (layer.SubEmitterData.UseSubEmitters && layer.SubEmitterData.DeathEmitter != null)
            {
                var list = layer.SubEmitterData.DeathEmitter.GetMyLayers();
                for (int i = 0; i < list.Count; i++)
                    myVerts += CalculateVertsNeeded(list[i]) * layer.EmitterData.MaxParticles;
            }
            if (layer.SubEmitterData.UseSubEmitters && layer.SubEmitterData.CollisionEmitter != null)
            {
                var list = layer.SubEmitterData.CollisionEmitter.GetMyLayers();
                for (int i = 0; i < list.Count; i++)
                    myVerts += CalculateVertsNeeded(list[i]) * layer.EmitterData.MaxParticles;
            }

            return myVerts;
        }

        /// <summary>
        /// Fails only for a CustomMesh renderer with no mesh assigned; every other type passes.
        /// </summary>
        public static bool IsValidParameterSetted(PPLayer layer)
        {
            if (layer.RendererData.Type == PPRendererData.EType.CustomMesh && layer.RendererData.CustomMesh == null)
                return false;
            return true;
        }
        
        /// <summary>
        /// Bits map to modifiers as 0 Rotation, 1 Scale, 2 UV, 3 Color, 4 Gravity, 5 Bomb, 6
        /// Turbulence, 7 Vortex, 8 Drag, 9 Acceleration, 10 Velocity, 11 AdvanceShader. A mask of 5
        /// (bits 0 and 2) disables Rotation and UV, and higher bits are ignored.
        /// </summary>
        public static void DisableModifierByMask(int mask, PPNode node)
        {
            if ((mask & (1 << 9)) > 0) node.DisableModifier(NodeModifierData.EType.Acceleration);
            if ((mask & (1 << 11)) > 0) node.DisableModifier(NodeModifierData.EType.AdvanceShader);
            if ((mask & (1 << 5)) > 0) node.DisableModifier(NodeModifierData.EType.Bomb);
            if ((mask & (1 << 3)) > 0) node.DisableModifier(NodeModifierData.EType.Color);
            if ((mask & (1 << 8)) > 0) node.DisableModifier(NodeModifierData.EType.Drag);
            if ((mask & (1 << 4)) > 0) node.DisableModifier(NodeModifierData.EType.Gravity);
            if ((mask & (1 << 0)) > 0) node.DisableModifier(NodeModifierData.EType.Rotation);
            if ((mask & (1 << 1)) > 0) node.DisableModifier(NodeModifierData.EType.Scale);
            if ((mask & (1 << 6)) > 0) node.DisableModifier(NodeModifierData.EType.Turbulence);
            if ((mask & (1 << 2)) > 0) node.DisableModifier(NodeModifierData.EType.UV);
            if ((mask & (1 << 10)) > 0) node.DisableModifier(NodeModifierData.EType.Velocity);
            if ((mask & (1 << 7)) > 0) node.DisableModifier(NodeModifierData.EType.Vortex);
        }
    }
}
