using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Backend;
using DorreZo.Utils;
using Xunit;

namespace DorreZo.Tests
{
    /// <summary>
    /// Each test starts with empty player folders, fresh non-WPF singletons and the backend
    /// stand-in listening on the port that the tests' App.config names, with its own data folder.
    /// </summary>
    public abstract class JobTestBase : IDisposable
    {
        public const int Port = 18085;
        protected readonly string DataFolder;
        protected readonly BackendServer Backend;

        protected JobTestBase()
        {
            ResetSingletons();
            // The program joins its paths with "\\", so off Windows its files sit beside the
            // folders with the folder's name and a backslash in front of their own.
            foreach (DirectoryInfo directory in new[] { FileUtils.Instance.MediaDirectory, FileUtils.Instance.ArchiveDirectory })
            {
                foreach (FileInfo file in directory.GetFiles().Concat(directory.Parent.GetFiles().Where(f => f.Name.StartsWith(directory.Name + "\\"))))
                    file.Delete();
            }
            DataFolder = Path.Combine(Path.GetTempPath(), "backend-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(DataFolder, "media"));
            Directory.CreateDirectory(Path.Combine(DataFolder, "updates"));
            Backend = new BackendServer(Port, DataFolder);
            Backend.Start();
        }

        private static void ResetSingletons()
        {
            Type[] types;
            try { types = typeof(PlayerApp).Assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
            foreach (Type type in types.Where(t => t.Namespace == "DorreZo.Service" || t.Namespace == "DorreZo.Manager" || t.Namespace == "DorreZo.Utils"))
            {
                try { type.GetField("_instance", BindingFlags.Static | BindingFlags.NonPublic)?.SetValue(null, null); }
                catch (Exception) { } // a WPF type cannot be loaded under Mono
            }
        }

        /// <summary>The stand-in answers the template with this JSON.</summary>
        protected void Reply(string template, string json)
        {
            File.WriteAllText(Path.Combine(DataFolder, template + ".json"), json);
        }

        protected List<BackendRequest> Sent(string template)
        {
            return Backend.Requests.Where(r => r.Template == template).ToList();
        }

        protected static void WaitUntil(Func<bool> condition, int seconds = 20)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition() && DateTime.Now < end)
                Thread.Sleep(100);
            Assert.True(condition());
        }

        public virtual void Dispose()
        {
            Backend.Dispose();
            try { Directory.Delete(DataFolder, true); } catch (IOException) { }
        }
    }
}
