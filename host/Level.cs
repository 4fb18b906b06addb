// The host's scene Level (see Scenes.cs).
namespace Host
{
    public static partial class Scenes
    {
        static void Level()
        {
            Managers();
            MainCamera();
            Canvas();
        }
    }
}
