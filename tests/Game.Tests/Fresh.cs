/*
 * Gives each test a reset engine, its own temporary directory as persistentDataPath and no loaded
 * game data, then deletes the directory afterwards.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>A clean engine and an empty persistentDataPath for each test.</summary>
    public abstract class Fresh : IDisposable
    {
        protected readonly string DataDir = Path.Combine(Path.GetTempPath(), "farm-tests", Guid.NewGuid().ToString("N"));

        protected Fresh()
        {
            Engine.Reset();
            Directory.CreateDirectory(DataDir);
            Application.persistentDataPath = DataDir;
            LevelDataBase.gameData = null;
        }

        public virtual void Dispose()
        {
            Engine.Reset();
            Directory.Delete(DataDir, true);
        }
    }
}
