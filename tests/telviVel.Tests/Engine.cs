using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using mvAppSDKLib;
using telviVel;

namespace telviVel.Tests
{
    /// <summary>
    /// MVRTL over the engine stand-in, set up as MVRTL.Init does but without its WPF part
    /// (Application.Current, which Mono lacks). The timer is not run: Tick calls what its Tick
    /// event calls. Raised records what MVRTL reports to the windows.
    /// </summary>
    internal sealed class Engine : IDisposable
    {
        public readonly MVRTL R = new MVRTL();
        public readonly MVCoordinator Coord;
        public readonly List<ENGINE_STATE> Raised = new List<ENGINE_STATE>();
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "telviVel.Tests", Guid.NewGuid().ToString("N"));

        public Engine()
        {
            Directory.CreateDirectory(Dir);
            Coord = (MVCoordinator)Field("m_mvAppCoord").GetValue(R);
            // The stand-in keeps its settings in its work folder; the tests keep theirs beside themselves.
            typeof(MVCoordinatorClass).GetField("m_sWork", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Coord, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "work"));
            Coord.Initialize(1033, out int nResult);
            R.ImportAddonExist = Coord.InitImportAddonManager("ENU") != 0;
            R.ExportAddonExist = Coord.InitExportAddonManager("ENU") != 0;
            Set("m_vStylesList", new StylesList());
            R.evTimerUpdate += s => Raised.Add(s);
        }

        public void Set(string sField, object value)
        {
            FieldInfo f = Field(sField);
            f.SetValue(R, value is string s && f.FieldType.IsEnum ? Enum.Parse(f.FieldType, s) : value);
        }

        private static FieldInfo Field(string sField) { return typeof(MVRTL).GetField(sField, BindingFlags.NonPublic | BindingFlags.Instance); }

        /// <summary>Ticks the timer until MVRTL is idle again.</summary>
        public void TickUntilIdle()
        {
            for (int i = 0; i < 50 && R.EngineCurState != ENGINE_STATE.IDLE; i++)
                Tick();
        }

        public void Tick() { typeof(MVRTL).GetMethod("UpdateTimer", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(R, new object[] { null, EventArgs.Empty }); }

        /// <summary>The start-up chain Init begins: import add-ons, styles, export add-ons.</summary>
        public void StartUp()
        {
            Set("m_nCurState", ENGINE_STATE.LOADING_ADDON_IMPORT);
            TickUntilIdle();
        }

        /// <summary>A PNG of the given size (its header only).</summary>
        public string Png(string sName, int w, int h)
        {
            byte[] b = new byte[33];
            new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10, 0, 0, 0, 13, (byte)'I', (byte)'H', (byte)'D', (byte)'R' }.CopyTo(b, 0);
            BitConverter.GetBytes(w).CopyTo(b, 16);
            BitConverter.GetBytes(h).CopyTo(b, 20);
            Array.Reverse(b, 16, 4);
            Array.Reverse(b, 20, 4);
            return Write(sName, b);
        }

        /// <summary>A silent WAV (8 kHz, 8 bit, mono) of the given seconds.</summary>
        public string Wav(string sName, int nSeconds)
        {
            byte[] b = new byte[44 + 8000 * nSeconds];
            System.Text.Encoding.ASCII.GetBytes("RIFF....WAVEfmt ").CopyTo(b, 0);
            BitConverter.GetBytes(8000).CopyTo(b, 28);
            return Write(sName, b);
        }

        /// <summary>An AVI of the given seconds and frame rate, 320x240 (its header only).</summary>
        public string Avi(string sName, int nSeconds, int nFps)
        {
            byte[] b = new byte[72];
            System.Text.Encoding.ASCII.GetBytes("RIFF....AVI LIST....hdrlavih").CopyTo(b, 0);
            BitConverter.GetBytes(1000000 / nFps).CopyTo(b, 32);
            BitConverter.GetBytes(nSeconds * nFps).CopyTo(b, 48);
            BitConverter.GetBytes(320).CopyTo(b, 64);
            BitConverter.GetBytes(240).CopyTo(b, 68);
            return Write(sName, b);
        }

        public string Write(string sName, byte[] b)
        {
            string sFile = Path.Combine(Dir, sName);
            File.WriteAllBytes(sFile, b);
            return sFile;
        }

        public void Dispose()
        {
            R.Shutdown();
            Directory.Delete(Dir, true);
        }
    }
}
