using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using mvAppSDKLib;
using Xunit;

namespace telviVel.Tests
{
    /// <summary>
    /// The program's jobs through MVRTL over the engine stand-in, as far as they run without
    /// PresentationCore/PresentationFramework (see README).
    /// </summary>
    public class JobTests
    {
        [Fact]
        public void MakeAndSaveMovieFromSources()
        {
            using (var e = new Engine())
            {
                Assert.True(e.R.LoadPicSource(e.Png("a.png", 64, 48), out int nPic1, out _, out int w, out int h));
                Assert.Equal(new[] { 64, 48 }, new[] { w, h });
                Assert.True(e.R.LoadPicSource(e.Png("b.png", 32, 32), out int nPic2, out _, out _, out _));
                Assert.True(e.R.LoadMusSource(e.Wav("song.wav", 6), out int nMus, out _, out _, out double dblDur, out _, out _, out _, out _, out _, out _, out _));
                Assert.Equal(6, dblDur);
                // What AddMVVisual and AddMVMusic do for each item of their lists (whose items need PresentationCore).
                foreach (int nId in new[] { nPic1, nPic2, nMus })
                    e.Coord.AddMediaToCollection(nId, out _);

                e.R.OutputPath = Path.Combine(e.Dir, "movie.wmv");
                e.R.MakeMV4Save();
                e.TickUntilIdle();

                Assert.Equal("ANALYZING_MEDIA_FOR_SAVE,MAKING_TALMEDOR_FOR_SAVE,SAVING_TALMEDOR",
                             string.Join(",", e.Raised.Where(s => s != ENGINE_STATE.IDLE).Distinct()));
                Assert.True(File.Exists(e.R.OutputPath));
                // The two pictures are fitted to the music's length.
                Assert.True(e.R.GetMVForPreviewDuration(out double dblMovie));
                Assert.Equal(6, dblMovie);

                e.R.SetPreviewWndHandle((IntPtr)1);
                e.R.SetupPreview();
                e.R.PlayPreview();
                Assert.Equal(ENGINE_STATE.PLAYING_TALMEDOR, e.R.EngineCurState);
            }
        }

        [Fact]
        public void MakeStopsAfterAnalysisWhenASourceIsGone()
        {
            using (var e = new Engine())
            {
                string sPic = e.Png("gone.png", 64, 48);
                e.R.LoadPicSource(sPic, out int nPic, out _, out _, out _);
                e.Coord.AddMediaToCollection(nPic, out _);
                File.Delete(sPic);

                e.R.OutputPath = Path.Combine(e.Dir, "movie.wmv");
                e.R.MakeMV4Save();
                e.TickUntilIdle();

                Assert.Equal(ENGINE_STATE.ERR_GET_ANALYSE_PROGRESS, e.Raised.Last(s => s != ENGINE_STATE.IDLE));
                Assert.Equal(1u, e.R.FailedAnalysisMediaCount);
                Assert.False(File.Exists(e.R.OutputPath));
            }
        }

        [Fact]
        public void StylesAndGroupsLoadAtStartUp()
        {
            using (var e = new Engine())
            {
                e.StartUp();

                Assert.True(e.R.m_bInitDone);
                Assert.Equal(new[] { "Classic_Cuts", "Travel_Diary", "Party_Lights", "Memory_Lane", "Sports_Action", "Wedding_Bells" },
                             e.R.MVStylesList.Select(s => s.InternalName));
                Assert.Equal(new[] { "Everyday", "Simple", "Travel", "Celebration", "Family", "Sport" }, e.R.MVStyleGroups);

                e.R.MVStylesList.RefreshStylesByGroup("Family");
                Assert.Equal(new[] { "Memory_Lane", "Wedding_Bells" }, e.R.MVStylesList.Where(s => s.IsShown).Select(s => s.InternalName));
            }
        }

        [Fact]
        public void ExportAndImportAddonsAreTheBuiltDlls()
        {
            using (var e = new Engine())
            {
                e.StartUp();

                e.R.GetExportAddonManagerCount(out uint nCount);
                Assert.Equal(new[] { "ExportBurnerTabDll", "ExportMobileTabDll" }, Enumerable.Range(0, (int)nCount).Select(i =>
                {
                    Assert.True(e.R.GetExportTabDllPath((uint)i, out string sDll));
                    return AssemblyName.GetAssemblyName(sDll).Name;
                }));
                Assert.False(e.R.GetExportTabDllPath(nCount, out _));

                Assert.True(e.R.GetImportUIDllPath(0, out string sImport));
                Assert.Equal("ImportCameraDll", AssemblyName.GetAssemblyName(sImport).Name);
            }
        }

        /// <summary>
        /// SubmitProductKey itself needs PresentationFramework (App.mvEngine, MessageBox); EnterKey
        /// is its call to the engine. The trial blocks Wedding_Bells: a netbook shows it locked,
        /// a basic edition hides it.
        /// </summary>
        [Theory]
        [InlineData("Netbook", "IS_OTHERS", true)]
        [InlineData("OEMB", "IS_EVAL_BASIC", false)]
        public void ProductKeyIsRefusedAndBlockedStylesStayLocked(string sForWhom, string sWhom, bool bShown)
        {
            using (var e = new Engine())
            {
                Assert.False(e.R.EnterKey("Ann", "ABCDE-12345-FGHIJ", false, out int nError));
                Assert.Equal((int)ProdKeyRes.INVALID_PRODUCT, nError);
                e.R.IsPurchased(out int nPurchased);
                Assert.Equal((int)LICENSE_TYPE.NOT_PURCHASED, nPurchased);

                e.Set("m_sForWhom", sForWhom);
                e.Set("m_nWhom", sWhom);
                e.Set("m_nFamily", "REVEAL_PLUS");
                e.StartUp();

                Styles wedding = e.R.MVStylesList.SingleOrDefault(s => s.InternalName == "Wedding_Bells");
                Assert.Equal(bShown, wedding != null && wedding.IsLocked);
                Assert.Equal(5, e.R.MVStylesList.Count(s => !s.IsLocked));
            }
        }

        [Fact]
        public void CopyrightOpacityTravelsInTheColoursTopByte()
        {
            using (var e = new Engine())
            {
                e.R.ApplyCopyrightInfo(1, "(c) Ann", 0xFFFFFFFF, "Arial", 0, new Rect(0.1, 0.8, 0.5, 0.1), 1, 0x00336699, 0.5);

                e.Coord.GetCopyrightInfo(out _, out _, out _, out _, out _, out _, out uint nPacked, out _, out _, out _, out _, out _);
                Assert.Equal(0x7F336699u, nPacked);
                e.R.GetCopyrightInfo(out _, out _, out _, out _, out _, out Rect rc, out int nUseBg, out uint nBgColor, out double dOpacity);
                Assert.Equal(0xFF336699u, nBgColor);
                Assert.Equal(127 / 255.0, dOpacity, 6);
                Assert.Equal(new Rect(0.1, 0.8, 0.5, 0.1), rc);
            }
        }
    }
}
