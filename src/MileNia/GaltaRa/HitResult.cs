using System;

namespace MileNia.GaltaRa
{
    /// <summary>
    /// An object hit by a picking ray, sorted nearest first
    /// </summary>
    public sealed class HitResult : IComparable<HitResult>
    {
        private readonly float _distance;

        public HitResult(float distance, SceneObject o)
        {
            _distance = distance;
            SceneObject = o;
        }

        public SceneObject SceneObject { get; private set; }

        public int CompareTo(HitResult other)
        {
            return _distance.CompareTo(other._distance);
        }
    }
}
