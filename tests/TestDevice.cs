using App.Cameras;
using Microsoft.Xna.Framework.Graphics;

namespace MileNia.GaltaRa.Tests
{
    /// <summary>
    /// A device of the XNA stand-in and a collection that loads its objects on it, as Scene does
    /// </summary>
    internal static class TestDevice
    {
        public static GraphicsDevice Create()
        {
            return new GraphicsDevice(GraphicsAdapter.DefaultAdapter, GraphicsProfile.HiDef,
                new PresentationParameters { BackBufferWidth = 200, BackBufferHeight = 100 });
        }

        public static SceneObjectCollection Collection()
        {
            return new SceneObjectCollection { Device = Create() };
        }
    }
}
