// The host's scene Editor (see Scenes.cs).
namespace Host
{
    public static partial class Scenes
    {
        static void Editor()
        {
            Managers();
            MainCamera();
            Canvas();
        }
    }
}
