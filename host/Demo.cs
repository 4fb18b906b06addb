// The host's scene Demo (see Scenes.cs).
namespace Host
{
    public static partial class Scenes
    {
        static void Demo()
        {
            Managers();
            MainCamera();
            Canvas();
        }
    }
}
