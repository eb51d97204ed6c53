/*
 * Passes per-node shader parameters through mesh channels: three values in the normal and four in
 * the tangent. Constant or random parameters are sampled once at rebirth, while curve parameters
 * are re-evaluated for the node every frame.
 */
using UnityEngine;

namespace PP
{
    public class AdvanceShaderModifier : NodeModifier
    {
        public AdvanceShaderModifier(NodeModifierData data) : base(data)
        {
        }

        /// <summary>
        /// ShaderParam1 is stored on the node but not placed into the channels; channel x comes
        /// from node age instead.
        /// </summary>
        public override void OnRebirth(PPNode node)
        {
            node.ShaderParam1 = _data.ShaderParam1.GetValue(node.EmitterElapsedTime);
            node.ShaderParam2 = _data.ShaderParam2.GetValue(node.EmitterElapsedTime);
            node.ShaderParam3 = _data.ShaderParam3.GetValue(node.EmitterElapsedTime);
            node.ShaderParam4 = _data.ShaderParam4.GetValue(node.EmitterElapsedTime);
            node.ShaderParam5 = _data.ShaderParam5.GetValue(node.EmitterElapsedTime);
            node.ShaderParam6 = _data.ShaderParam6.GetValue(node.EmitterElapsedTime);
            node.ShaderParam7 = _data.ShaderParam7.GetValue(node.EmitterElapsedTime);
        }

        public override void ModifyNode(PPNode node, float deltaTime)
        {
            Vector3 shaderParams = Vector3.zero;
            // With ApplyTimeToShader set, x carries the node's elapsed time, so a node 0.5 seconds
            // old sends 0.5; otherwise it is 1.
            shaderParams.x = _data.ApplyTimeToShader ? node.ElapsedTime : 1.0f;
            shaderParams.y = _data.ShaderParam2.Type != DFloat.ETypes.Curve ? node.ShaderParam2 : _data.ShaderParam2.GetValue(node);
            shaderParams.z = _data.ShaderParam3.Type != DFloat.ETypes.Curve ? node.ShaderParam3 : _data.ShaderParam3.GetValue(node);

            Vector4 shaderParams2 = Vector4.zero;
            shaderParams2.x = _data.ShaderParam4.Type != DFloat.ETypes.Curve ? node.ShaderParam4 : _data.ShaderParam4.GetValue(node);
            shaderParams2.y = _data.ShaderParam5.Type != DFloat.ETypes.Curve ? node.ShaderParam5 : _data.ShaderParam5.GetValue(node);
            shaderParams2.z = _data.ShaderParam6.Type != DFloat.ETypes.Curve ? node.ShaderParam6 : _data.ShaderParam6.GetValue(node);
            shaderParams2.w = _data.ShaderParam7.Type != DFloat.ETypes.Curve ? node.ShaderParam7 : _data.ShaderParam7.GetValue(node);

            // The normal gets x and parameters 2 and 3, and the tangent gets parameters 4 to 7.
            node.Renderer.SetNormal(shaderParams);
            node.Renderer.SetTangents(shaderParams2);
        }
    }
}
