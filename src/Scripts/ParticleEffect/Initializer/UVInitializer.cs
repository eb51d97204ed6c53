/*
 * Assigns each node its texture region, either one frame from a sprite sheet built once in the
 * constructor or the fixed UVStart and UVDimensions. Original and current UV values are set
 * together.
 */
using UnityEngine;

namespace PP
{
    public class UVInitializer : NodeInitializer
    {
        private PPUVAnimation _anim;

        public UVInitializer(NodeInitializerData data) : base(data)
        {
            if (_data.UVBuildFrames)
            {
                // Splits the region into tiles: UVDimensions (1,1) with XTile 4 and YTile 2 gives
                // frames of 0.25 by 0.5.
                var uw = _data.UVDimensions.x / _data.XTile;
                var uh = _data.UVDimensions.y / _data.YTile;
                var uvDimensions = new Vector2(uw, uh);

                _anim = new PPUVAnimation();
                _anim.BuildUVAnim(_data.UVStart, uvDimensions, _data.XTile, _data.YTile);
            }
        }

        public override void InitNode(PPNode node)
        {
            if (_data.UVBuildFrames)
            {
                // The sampled frame value is truncated to an int, so 2.9 selects frame 2.
                var frame = (int)_data.UVFrame.GetValue(node.EmitterElapsedTime);
                var start = Vector2.zero;
                var size = Vector2.one;
                _anim.GetFrame(frame, ref start, ref size);

                node.OriUVStart = node.UVStart = start;
                node.OriUVDimension = node.UVDimension = size;
            }
            else
            {
                node.OriUVStart = node.UVStart = _data.UVStart;
                node.OriUVDimension = node.UVDimension = _data.UVDimensions;
            }
        }
    }
}
