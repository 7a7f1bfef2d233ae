using UnityEngine;

namespace PerformanceMT
{
    /// <summary>
    /// A fixed piece of CPU work each frame: the largest prime below a random number under 1000,
    /// found by trial division.
    /// </summary>
    public class DoSomethingHeavy2 : MonoBehaviour
    {
        static readonly System.Random random = new System.Random();
        public int largestPrime;

        void Update()
        {
            for (int n = random.Next(3, 1000) - 1; n > 1; n--)
            {
                int d = 2;
                while (d * d <= n && n % d != 0) d++;
                if (d * d > n)
                {
                    largestPrime = n;
                    break;
                }
            }
        }
    }
}
