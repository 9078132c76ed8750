using System;

namespace LethalControls.Core
{
    /// <summary>Stacks callout blocks along a column: in order, apart by the gap, inside the bounds, each as near its target as the others allow.</summary>
    public static class CalloutLayout
    {
        /// <summary>
        /// The centres for blocks of these heights that want to sit at these targets (in order). Least squares with
        /// the blocks kept apart: clusters of blocks that would overlap move together to their mean. When the blocks
        /// do not fit between min and max they start at min.
        /// </summary>
        public static float[] Distribute(float[] targets, float[] heights, float min, float max, float gap)
        {
            int n = targets.Length;
            var offset = new float[n];
            for (int i = 1; i < n; i++) offset[i] = offset[i - 1] + heights[i - 1] + gap;
            // With the offsets removed, keeping order and gaps means the starts never decrease.
            // A cluster's start is the mean of its members' starts, so its size is its weight.
            var value = new float[n];
            var count = new int[n];
            int blocks = 0;
            for (int i = 0; i < n; i++)
            {
                value[blocks] = targets[i] - heights[i] / 2f - offset[i];
                count[blocks] = 1;
                blocks++;
                while (blocks > 1 && value[blocks - 2] > value[blocks - 1])
                {
                    int w = count[blocks - 2] + count[blocks - 1];
                    value[blocks - 2] = (value[blocks - 2] * count[blocks - 2] + value[blocks - 1] * count[blocks - 1]) / w;
                    count[blocks - 2] = w;
                    blocks--;
                }
            }
            float lo = min, hi = n == 0 ? max : max - offset[n - 1] - heights[n - 1];
            var centres = new float[n];
            for (int b = 0, i = 0; b < blocks; b++)
            {
                float start = Math.Max(lo, Math.Min(hi, value[b]));
                for (int k = 0; k < count[b]; k++, i++) centres[i] = start + offset[i] + heights[i] / 2f;
            }
            return centres;
        }
    }
}
