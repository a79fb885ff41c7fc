using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Program.Tests
{
    /// <summary>Each test starts from an empty scene, with the application's folders under a new temporary root.</summary>
    public abstract class EngineTest : IDisposable
    {
        protected readonly string Root;

        protected EngineTest()
        {
            EngineHost.Reset();
            EngineHost.ThrowExceptions = true;
            Root = Path.Combine(Path.GetTempPath(), "program-tests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable(Application.RootVariable, Root);
        }

        public virtual void Dispose()
        {
            EngineHost.Reset();
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }
    }
}
