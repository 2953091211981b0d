using System;
using System.IO;
using System.Threading;
using DRAVEVIO.Robotics.Paint.TPU;
using DRAVEVIO.Robotics.Paint.TPU.Controls;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Writes a device model with its PIB files into a new temporary folder and loads it.</summary>
    internal static class Model
    {
        /// <summary>
        /// Loads the model; files are pairs of a path under the PIB's files folder and its text.
        /// Returns the files folder.
        /// </summary>
        public static string Load(string xml, params string[] files)
        {
            string folder = Path.Combine(Path.GetTempPath(), "ips-" + Guid.NewGuid().ToString("N"));
            string filesFolder = Path.Combine(folder, "Files");
            Directory.CreateDirectory(filesFolder);
            for (int i = 0; i + 1 < files.Length; i += 2)
            {
                string path = Path.Combine(filesFolder, files[i]);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, files[i + 1]);
            }
            string model = Path.Combine(folder, "Model.xml");
            File.WriteAllText(model, xml);
            DRAVEVIO.Robotics.Paint.PIB.PIB.Load(model);
            TpuPopupBase.Answer = null;
            return filesFolder;
        }

        /// <summary>Opens the screen in a new pendant and waits until its data is initialized.</summary>
        public static TpuPendant Open(TpuWindowBase screen)
        {
            TpuPendant pendant = new TpuPendant();
            Assert.True(pendant.Open(screen, null));
            pendant.WaitIdle();
            return pendant;
        }

        /// <summary>Waits up to 10 s until the condition holds.</summary>
        public static bool WaitFor(Func<bool> condition)
        {
            DateTime end = DateTime.Now.AddSeconds(10);
            while (!condition() && DateTime.Now < end)
                Thread.Sleep(20);
            return condition();
        }
    }
}
