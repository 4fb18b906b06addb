using Host;
using UnityEngine;

namespace Game.Tests
{
    /// <summary>Drives the host's scenes with its typed commands, as a player would.</summary>
    public abstract class Play : Fresh
    {
        protected Shell Shell;

        protected void Open(string scene) => Shell = Shell.Start(scene);

        /// <summary>Chooses a level in LevelSelect, as a player does, and waits for it to load.</summary>
        protected void OpenLevel(int chapter, int level)
        {
            Open("LevelSelect");
            Do($"click BtnLevel{chapter}", $"click \"BtnLevel{chapter} - {level}\"", "wait 1.2");
        }

        protected static string Text(string path)
            => Obj(path).GetComponent<UnityEngine.UI.Text>()?.text ?? Get<TMPro.TextMeshProUGUI>(path).text;
        protected static bool Active(string path) => Obj(path).activeInHierarchy;

        protected string Do(params string[] lines)
        {
            string output = "";
            foreach (var line in lines) output += Shell.Run(line);
            // A script's exception is logged and the game goes on, as in Unity; a test fails on it.
            Xunit.Assert.Empty(Engine.Errors);
            return output;
        }

        protected static GameObject Obj(string path) => Shell.Find(path);
        protected static T Get<T>(string path) => Shell.Find(path).GetComponent<T>();
        protected static string Scene => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
    }
}
