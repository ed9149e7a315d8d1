using System.Security.Cryptography;

namespace medicine.Resources
{
    public class modulo
    {
        /// <summary>
        /// Affine map modulo 101. For example, a=3, b=5, x=10 gives 35. Results stay in 0..100 only
        /// when a*x + b is not negative, because C# % keeps the sign.
        /// </summary>
        public static int Transform(int x, int a, int b)
        {
            return (a * x + b) % 101;
        }

        /// <summary>
        /// a must not be a multiple of 101, and y and b must lie in 0..100 so that y - b + 101 is
        /// not negative. For example, a=3 has inverse 34, so y=35, b=5 gives 34 * 131 % 101 = 10.
        /// </summary>
        public static int InverseTransform(int y, int a, int b)
        {
            // Tìm nghịch đảo của a trong modulo p
            int aInverse = ModInverse(a, 101);

            // Tính toán lại giá trị gốc x
            return aInverse * (y - b + 101) % 101;
        }

        /// <summary>
        /// Extended Euclid. For a=3, m=101 it returns 34, since 3 * 34 = 102, which is 1 more than
        /// 101.
        /// </summary>
        private static int ModInverse(int a, int m)
        {
            int m0 = m;
            int x0 = 0;
            int x1 = 1;

            while (a > 1)
            {
                // Tính thương của a chia m
                int q = a / m;

                // Cập nhật m và a
                int temp = m;
                m = a % m;
                a = temp;

                // Cập nhật x0 và x1
                int tempX = x1 - q * x0;
                x1 = x0;
                x0 = tempX;
            }

            // Đảm bảo x nhận giá trị từ 0 đến m-1
            return (x1 + m0) % m0;
        }
    }
}
