/*
 * Float helpers for greatest common factor, least common multiple, exponential damping and
 * clamping. The least common multiple divides before multiplying: (12/4)·8 = 24.
 */
using System;
using UnityEngine;

namespace BraviLor.Scripts.Utilities
{
    public static class MathUtility
    {
        public static float GreatestCommonFactor(float a, float b)
        {
            // Uses Euclid's algorithm with float remainders. For 12 and 8, the pair goes (8,4)
            // then (4,0), returning 4; if b is zero or less, a is returned unchanged.
            while (b > 0)
            {
                var rem = b;
                b = a % b;
                a = rem;
            }
            return a;
        }        
        
        public static float LeastCommonMultiple(float a, float b)
        {
            return (a / GreatestCommonFactor(a, b)) * b;
        }

        public static float DampenFactor(float speed, float elapsed)
        {
            if (speed < 0)
            {
                return 1;
            }
            
            // Computes 1 - e^(-speed·elapsed), which rises from 0 toward 1. For example, speed 2
            // over 0.5 s gives about 0.63.
            return 1f - Mathf.Pow(
                (float)Math.E
                , -speed * elapsed
            );
        }

        public static float Clamp(this float value, float min, float max)
        {
            return Mathf.Clamp(value, min, max);
        }
    }
}
