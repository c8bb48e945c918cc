using UnityEngine;

namespace Utils.Math
{
    /// <summary>
    /// A curve that can fill a LineRenderer with points along itself.
    /// </summary>
    public interface ILineRendererBuilder
    {
        void SetLineRendererVertices(LineRenderer lr);
        void SetLineRendererVertices(LineRenderer lr, int subdivisionFactor);
    }
}
