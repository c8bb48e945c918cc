namespace Utils.Math
{
    public static class MathUtils
    {
        /// <summary>
        /// The Bernstein basis polynomial b(i, n) at t: C(n, i) * t^i * (1 - t)^(n - i).
        /// </summary>
        public static float BernsteinPolynomial(int i, int n, float t)
        {
            float binomial = 1;
            for (int k = 1; k <= i; ++k)
            {
                binomial = binomial * (n - i + k) / k;
            }
            return binomial * (float)System.Math.Pow(t, i) * (float)System.Math.Pow(1 - t, n - i);
        }
    }
}
