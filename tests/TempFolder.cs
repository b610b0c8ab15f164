/*
 * Gives each derived test a fresh, uniquely named folder under the temp path, created on
 * construction and deleted recursively, with its contents, on Dispose.
 */
using System;
using System.IO;

namespace tests
{
    /// <summary>A new folder for each test, deleted after it.</summary>
    public abstract class TempFolder : IDisposable
    {
        protected readonly string Dir = Path.Combine(Path.GetTempPath(), "calnorio-" + Guid.NewGuid().ToString("N"));

        protected TempFolder()
        {
            Directory.CreateDirectory(Dir);
        }

        public virtual void Dispose()
        {
            Directory.Delete(Dir, true);
        }
    }
}
