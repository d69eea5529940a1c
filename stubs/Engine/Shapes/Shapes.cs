// Stand-in for Shapes (the vector shape renderers): plain components holding the values the scripts
// set; nothing is drawn.
using System;
using UnityEngine;

namespace Shapes
{
    public class Disc : MonoBehaviour
    {
        public float Radius { get; set; } = 1f;
        public float Thickness { get; set; } = 0.5f;
        public float AngRadiansStart { get; set; }
        public float AngRadiansEnd { get; set; } = MathF.PI * 2f;
        public Color Color { get; set; } = Color.white;
    }

    public class Line : MonoBehaviour
    {
        public Vector3 Start { get; set; }
        public Vector3 End { get; set; } = Vector3.right;
    }
}
