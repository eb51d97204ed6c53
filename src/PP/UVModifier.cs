/*
 * Animates node UVs in four ways chosen by UVChangeType. SingleImage and TextureSheet share a
 * frame table built once from UVDimensions split into XTile by YTile cells. TextureSheet picks a
 * frame by index and SingleImage by time. Scroll shifts UVStart, and Scale widens the UV rectangle
 * around its centre. For Scroll and Scale, speeds of type Constant or RandomBetweenTwoConstants
 * are added scaled by delta time. Any other type is treated as a total offset from the node's
 * original UVs.
 */
using UnityEngine;


namespace PP
{
    public class UVModifier : NodeModifier
    {
        /// <summary>
        /// Built only for SingleImage and TextureSheet and stays null otherwise; only those two
        /// types read it.
        /// </summary>
        protected PPUVAnimation _anim;

        public UVModifier(NodeModifierData data) : base(data)
        {
            if (_data.UVChangeType == NodeModifierData.EUVChangeType.SingleImage || _data.UVChangeType == NodeModifierData.EUVChangeType.TextureSheet)
            {
                _anim = new PPUVAnimation();
                // Cell size per tile: UVDimensions of (1,1) with XTile 4 and YTile 2 gives (0.25,
                // 0.5).
                float spriteX = _data.UVDimensions.x / _data.XTile;
                float spriteY = _data.UVDimensions.y / _data.YTile;
                Vector2 UVDimensions = new Vector2(spriteX, spriteY);
                _anim.BuildUVAnim(_data.UVStart, UVDimensions, _data.XTile, _data.YTile);
            }
        }

        public override void OnRebirth(PPNode node)
        {
            if (_data.UVChangeType == NodeModifierData.EUVChangeType.SingleImage || _data.UVChangeType == NodeModifierData.EUVChangeType.TextureSheet)
            {
                // The integer Random.Range excludes its upper bound, so the start frame runs from
                // 0 to frames.Length − 1 and the row from 0 to YTile − 1.
                node.UVRandomStart = UnityEngine.Random.Range(0, _anim.frames.Length);
                node.UVRandomRow = UnityEngine.Random.Range(0, _data.YTile);
            }

        }

        public override void ModifyNode(PPNode node, float deltaTime)
        {
            if (_data.UVChangeType == NodeModifierData.EUVChangeType.TextureSheet)
            {
                // The cast truncates, so a curve value of 2.9 selects frame 2.
                int index = (int)_data.UVFrame.GetValue(node);

                Vector2 start = Vector2.zero;
                Vector2 dim = Vector2.one;
                _anim.GetFrame(index, ref start, ref dim);

                node.UVStart = start;
                node.UVDimension = dim;

            }
            else if (_data.UVChangeType == NodeModifierData.EUVChangeType.SingleImage)
            {
                Vector2 start = Vector2.zero;
                Vector2 dim = Vector2.one;
                // A negative UVLoopTime makes one loop span the node's whole life.
                float time = _data.UVLoopTime < 0 ? node.Life : _data.UVLoopTime;
                // Without UVRandomStart every node begins at frame 0.
                int randomStart = _data.UVRandomStart ? node.UVRandomStart : 0;
                _anim.GetFrameByTime(node, Data.UVSingleRow, Data.XTile, node.ElapsedTime, time, ref start, ref dim, randomStart);

                node.UVStart = start;
                node.UVDimension = dim;
            }
            else if (_data.UVChangeType == NodeModifierData.EUVChangeType.Scroll)
            {
                // Constant speeds are added scaled by delta time; other types give the total
                // offset from OriUVStart.
                if (_data.UVScrollXSpeed.Type == DFloat.ETypes.Constant || _data.UVScrollXSpeed.Type == DFloat.ETypes.RandomBetweenTwoConstants)
                {
                    node.UVStart.x += _data.UVScrollXSpeed.GetValue(node) * deltaTime;
                }
                else
                {
                    node.UVStart.x = node.OriUVStart.x + _data.UVScrollXSpeed.GetValue(node);
                }

                if (_data.UVScrollYSpeed.Type == DFloat.ETypes.Constant || _data.UVScrollYSpeed.Type == DFloat.ETypes.RandomBetweenTwoConstants)
                {
                    node.UVStart.y += _data.UVScrollYSpeed.GetValue(node) * deltaTime;
                }
                else
                {
                    node.UVStart.y = node.OriUVStart.y + _data.UVScrollYSpeed.GetValue(node);
                }
            }
            else if (_data.UVChangeType == NodeModifierData.EUVChangeType.Scale)
            {
                if (_data.UVScaleXSpeed.Type == DFloat.ETypes.Constant || _data.UVScaleXSpeed.Type == DFloat.ETypes.RandomBetweenTwoConstants)
                {
                    // Moving the start back by s while widening by 2s keeps the centre fixed. For
                    // example, a start of 0.25, width 0.5 and s·dt of 0.05 give 0.2 and 0.6, and
                    // the centre stays at 0.5.
                    node.UVStart.x -= _data.UVScaleXSpeed.GetValue(node) * deltaTime;
                    node.UVDimension.x += _data.UVScaleXSpeed.GetValue(node) * deltaTime * 2;
                }
                else
                {
                    // Non-constant types set the rectangle directly from the original UVs, so the
                    // value is the total expansion, not a speed.
                    node.UVStart.x = node.OriUVStart.x - _data.UVScaleXSpeed.GetValue(node);
                    node.UVDimension.x = node.OriUVDimension.x + _data.UVScaleXSpeed.GetValue(node) * 2;
                }

                if (_data.UVScaleYSpeed.Type == DFloat.ETypes.Constant || _data.UVScaleYSpeed.Type == DFloat.ETypes.RandomBetweenTwoConstants)
                {
                    node.UVStart.y -= _data.UVScaleYSpeed.GetValue(node) * deltaTime;
                    node.UVDimension.y += _data.UVScaleYSpeed.GetValue(node) * deltaTime * 2;
                }
                else
                {
                    node.UVStart.y = node.OriUVStart.y - _data.UVScaleYSpeed.GetValue(node);
                    node.UVDimension.y = node.OriUVDimension.y + _data.UVScaleYSpeed.GetValue(node) * 2;
                }
            }
        }


    }

}
