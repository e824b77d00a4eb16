/*
 * Computes the integer square root of an int, rounded down.
 */
namespace selnovia.common.util
{
    public class MathUtil
    {
        /// <summary>
        /// Integer square root, rounded down; 0 for a negative value.
        /// </summary>
        public static int sqrt(int value)
        {
            if (value <= 0)
            {
                return 0;
            }
            int root = (int)System.Math.Sqrt(value);
            // The double estimate may be off by one either way, and these two loops correct it;
            // they square in long because 46341 squared already exceeds int.MaxValue.
            while ((long)root * root > value)
            {
                root--;
            }
            while ((long)(root + 1) * (root + 1) <= value)
            {
                root++;
            }
            return root;
        }
    }
}
