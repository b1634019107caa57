using System;

namespace MileNia.GaltaRa.Specific
{
    /// <summary>
    /// A node that only holds satellites; the scene does not draw it
    /// </summary>
    [Serializable]
    public sealed class Group : SceneObject
    {
        public Group()
        {
        }

        public Group(string id)
        {
            _id = id;
        }
    }
}
