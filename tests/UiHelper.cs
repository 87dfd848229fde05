using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Suite.Tests
{
    /// <summary>Calls into forms the way their events do, and answers the message boxes they show.</summary>
    static class UiHelper
    {
        public static object Call(object target, string method, params object[] args)
        {
            var m = target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) { throw e.InnerException; }
        }

        public static T Field<T>(object target, string name)
        {
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                if (f != null) return (T)f.GetValue(target);
            }
            throw new MissingFieldException(name);
        }

        /// <summary>
        /// Runs action; every modal window it opens is recorded by its text and then answered, or
        /// closed when no answer is given.
        /// </summary>
        public static List<string> AnswerDialogs(Action action, Action<Form> answer = null)
        {
            var seen = new List<string>();
            var before = new HashSet<Form>(Application.OpenForms.Cast<Form>());
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                    if (!before.Contains(f) && f.Modal)
                    {
                        // Mono's message box keeps its message in a private field.
                        var message = f.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
                        seen.Add(message != null ? (string)message.GetValue(f) : f.Text);
                        if (answer != null) answer(f);
                        else f.Close();
                    }
            };
            timer.Start();
            try { action(); }
            finally { timer.Stop(); timer.Dispose(); }
            return seen;
        }

        /// <summary>Lets go of the named mutex an earlier window of this process created.</summary>
        public static void ForgetEarlierCopies()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// Copies a file of the test's output folder to the same place under
        /// Application.StartupPath, where the code looks for it; in a test run that is the test
        /// host's folder. Dispose removes the copy.
        /// </summary>
        public static IDisposable BesideHost(string relativePath)
        {
            string from = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, relativePath);
            string to = Path.Combine(Application.StartupPath, relativePath);
            if (Path.GetFullPath(from) == Path.GetFullPath(to)) return new Removal(null);
            Directory.CreateDirectory(Path.GetDirectoryName(to));
            File.Copy(from, to, true);
            return new Removal(to);
        }

        sealed class Removal : IDisposable
        {
            readonly string path;
            public Removal(string path) { this.path = path; }
            public void Dispose() { if (path != null) File.Delete(path); }
        }

        public static void Pump(int ms)
        {
            var end = DateTime.Now.AddMilliseconds(ms);
            while (DateTime.Now < end) { Application.DoEvents(); Thread.Sleep(10); }
        }
    }
}
