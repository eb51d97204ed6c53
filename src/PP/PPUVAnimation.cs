using UnityEngine;

namespace PP {
    public class PPUVAnimation {

        public Vector2[] frames;
        public Vector2[] UVDimensions;

        /// <summary>
        /// Get the UV position and dimension by index
        /// </summary>
        /// <param name="index">Index of the frame</param>
        /// <param name="uv">Output UV position</param>
        /// <param name="dm">Ouput UV dimension</param>
        public void GetFrame(int index, ref Vector2 uv, ref Vector2 dm) {

            // An index past the end wraps around. For example, index 7 of 5 frames gives 2.
            if(index >= frames.Length) {
                index = index % frames.Length;
            }
            uv = frames[index];
            dm = UVDimensions[index];
        }

        public void GetFrameByTime(PPNode node, bool singleRow, int cols, float curTime, float loopTime, ref Vector2 uv, ref Vector2 dm, int start = 0) {
            if(singleRow) {
                int row = node.UVRandomRow;

                float frac = curTime / (loopTime);

                int index = (int)(cols * frac);
                // Wrap the column within the row, then offset by the node's row. For example, cols
                // 4, row 2 and frac 1.3 give 5, wrapped to 1, plus 8, so index 9.
                index = (index % cols) + row * cols;

                uv = frames[index];
                dm = UVDimensions[index];
            } else {
                float frac = curTime / (loopTime);

                // The start offset shifts the phase, and the modulo wraps both the offset and
                // curTime past loopTime.
                int index = (int)(frames.Length * frac) + start;
                index = index % frames.Length;

                uv = frames[index];
                dm = UVDimensions[index];
            }
        }

        /// <summary>
        /// Build the UV Animation uv block, which is the basic data structure for the uv animation
        /// Only called once by the modifier
        /// </summary>
        /// <param name="start"></param>
        /// <param name="cellSize"></param>
        /// <param name="cols"></param>
        /// <param name="rows"></param>
        /// <returns></returns>
        public Vector2[] BuildUVAnim(Vector2 start, Vector2 cellSize, int cols, int rows) {
            int size = cols * rows;
            int index = 0;
            frames = new Vector2[size];
            UVDimensions = new Vector2[size];

            //Bottom left format
            Vector2 curPos = new Vector2(start.x, start.y + (rows * cellSize.y) - cellSize.y);
            // curPos is the top-left cell. For example, start.y 0, cellSize.y 0.25 and rows 4 give
            // 0.75, and rows step downward from it.
            frames[0] = curPos;
            // Frames are stored row-major, top row first, so index equals i * cols + j.
            for(int i = 0; i < rows; i++) {
                for(int j = 0; j < cols && index < size; index++, j++) {
                    frames[index].x = curPos.x + cellSize.x * j;
                    frames[index].y = curPos.y - cellSize.y * i;
                    UVDimensions[index] = cellSize;
                }
            }
            return frames;
        }
    }

}//:End of namespace
