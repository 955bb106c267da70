/*
 * Drives whole jobs of the program through e.R and e.Coord of an Engine that each test creates in
 * a using block. A test writes media files with helpers such as Png, Wav and Avi, loads them,
 * queues work and moves it on with Tick or TickUntilIdle. It then checks the states gathered in
 * e.Raised, the files written and the values read back. Saving follows a fixed order: load the
 * sources, add them to the collection, set OutputPath, call MakeMV4Save, then tick until idle. The
 * last test opens engines one after another to see what one session leaves for the next.
 */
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
                // The picture's size is reported back, so the 64 by 48 written by Png must come
                // out as w=64 and h=48.
                Assert.True(e.R.LoadPicSource(e.Png("a.png", 64, 48), out int nPic1, out _, out int w, out int h));
                Assert.Equal(new[] { 64, 48 }, new[] { w, h });
                Assert.True(e.R.LoadPicSource(e.Png("b.png", 32, 32), out int nPic2, out _, out _, out _));
                // The eleven out parameters mirror the engine's music call; only the id and
                // duration are used here, and a 6-second WAV must report 6.
                Assert.True(e.R.LoadMusSource(e.Wav("song.wav", 6), out int nMus, out _, out _, out double dblDur, out _, out _, out _, out _, out _, out _, out _));
                Assert.Equal(6, dblDur);
                // What AddMVVisual and AddMVMusic do for each item of their lists (whose items need PresentationCore).
                foreach (int nId in new[] { nPic1, nPic2, nMus })
                    e.Coord.AddMediaToCollection(nId, out _);

                // OutputPath must be set before MakeMV4Save, because the later File.Exists check
                // reads the same property.
                e.R.OutputPath = Path.Combine(e.Dir, "movie.wmv");
                e.R.MakeMV4Save();
                // MakeMV4Save only queues the job; nothing is analysed or written until the ticks
                // run it to IDLE.
                e.TickUntilIdle();

                // IDLE is dropped and repeats are collapsed, so the assertion checks the order of
                // the three save phases, however many ticks each takes.
                Assert.Equal("ANALYZING_MEDIA_FOR_SAVE,MAKING_TALMEDOR_FOR_SAVE,SAVING_TALMEDOR",
                             string.Join(",", e.Raised.Where(s => s != ENGINE_STATE.IDLE).Distinct()));
                Assert.True(File.Exists(e.R.OutputPath));
                // The two pictures are fitted to the music's length.
                Assert.True(e.R.GetMVForPreviewDuration(out double dblMovie));
                // Two pictures with six seconds of music give a six-second movie: the music's
                // length sets the movie's length, not the pictures.
                Assert.Equal(6, dblMovie);

                // A preview needs a window handle before SetupPreview, and 1 is used here as that
                // handle; PlayPreview then puts the engine into PLAYING_TALMEDOR.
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
                // The file is removed after it has been loaded and added, so the load succeeds and
                // the failure only appears once analysis reaches the file.
                File.Delete(sPic);

                e.R.OutputPath = Path.Combine(e.Dir, "movie.wmv");
                e.R.MakeMV4Save();
                e.TickUntilIdle();

                // Last(...) takes the final non-IDLE state, which shows that the job ended at the
                // analysis error and never went on to the make or save phases.
                Assert.Equal(ENGINE_STATE.ERR_GET_ANALYSE_PROGRESS, e.Raised.Last(s => s != ENGINE_STATE.IDLE));
                // One source was added and that one source failed, so the count is exactly 1u.
                Assert.Equal(1u, e.R.FailedAnalysisMediaCount);
                Assert.False(File.Exists(e.R.OutputPath));
            }
        }

        [Fact]
        public void MakeForSaveThatFailsIsReportedOnce()
        {
            using (var e = new Engine())
            {
                // Music alone passes the analysis, and the make then finds no picture or video.
                e.R.LoadMusSource(e.Wav("song.wav", 2), out int nMus, out _, out _, out _, out _, out _, out _, out _, out _, out _, out _);
                e.Coord.AddMediaToCollection(nMus, out _);

                e.R.OutputPath = Path.Combine(e.Dir, "movie.wmv");
                e.R.MakeMV4Save();
                e.TickUntilIdle();

                // Assert.Single with a value fails if the error was raised zero times or more than
                // once, so a repeated report of the make failure would break it.
                Assert.Single(e.Raised, ENGINE_STATE.ERR_MAKE_FILE_NOTFOUND);
                Assert.Equal(ENGINE_STATE.IDLE, e.R.EngineCurState);
            }
        }

        [Fact]
        public void StylesAndGroupsLoadAtStartUp()
        {
            using (var e = new Engine())
            {
                // StartUp fills m_bInitDone, the style list and the groups; the tests that check
                // styles or add-ons call it first.
                e.StartUp();

                Assert.True(e.R.m_bInitDone);
                // The order is checked as well as the content: seven styles in this sequence.
                Assert.Equal(new[] { "Classic_Cuts", "Travel_Diary", "Party_Lights", "Memory_Lane", "Sports_Action", "Wedding_Bells", "Artist_Groove" },
                             e.R.MVStylesList.Select(s => s.InternalName));
                Assert.Equal(new[] { "Everyday", "Simple", "Travel", "Celebration", "Family", "Sport" }, e.R.MVStyleGroups);

                e.R.MVStylesList.RefreshStylesByGroup("Family");
                // After filtering by Family only two styles have IsShown set, and they keep their
                // order in the list.
                Assert.Equal(new[] { "Memory_Lane", "Wedding_Bells" }, e.R.MVStylesList.Where(s => s.IsShown).Select(s => s.InternalName));

                // An artist style brings its song, which DoArtistStyle loads as the program's music.
                Styles artist = e.R.MVStylesList.Single(s => s.IsArtist);
                // ArtistMusic is a path that LoadMusSource accepts; the song is a quarter second
                // long, compared to 3 decimal places.
                Assert.True(e.R.LoadMusSource(artist.ArtistMusic, out _, out _, out _, out double dblSong, out _, out _, out _, out _, out _, out _, out _));
                Assert.Equal(0.25, dblSong, 3);
            }
        }

        [Fact]
        public void ExportAndImportAddonsAreTheBuiltDlls()
        {
            using (var e = new Engine())
            {
                e.StartUp();

                e.R.GetExportAddonManagerCount(out uint nCount);
                // Each index below the count must give a DLL path, and the assembly name read from
                // that file identifies which add-on was built there.
                Assert.Equal(new[] { "ExportBurnerTabDll", "ExportMobileTabDll" }, Enumerable.Range(0, (int)nCount).Select(i =>
                {
                    Assert.True(e.R.GetExportTabDllPath((uint)i, out string sDll));
                    return AssemblyName.GetAssemblyName(sDll).Name;
                }));
                // An index equal to the count is one past the end and is refused.
                Assert.False(e.R.GetExportTabDllPath(nCount, out _));

                // LaunchAddonTab: the direct share button for players opens the add-on with its id.
                uint nApple = Enumerable.Range(0, (int)nCount).Select(i => (uint)i).Single(i => e.R.GetExportAddonId(i, out uint nId) && nId == (uint)AddOnId.APPLE);
                Assert.True(e.R.GetExportTabDllPath(nApple, out string sMobile));
                Assert.Equal("ExportMobileTabDll", AssemblyName.GetAssemblyName(sMobile).Name);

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
                // A made-up key is refused with INVALID_PRODUCT, and the licence stays
                // NOT_PURCHASED below.
                Assert.False(e.R.EnterKey("Ann", "ABCDE-12345-FGHIJ", false, out int nError));
                Assert.Equal((int)ProdKeyRes.INVALID_PRODUCT, nError);
                e.R.IsPurchased(out int nPurchased);
                Assert.Equal((int)LICENSE_TYPE.NOT_PURCHASED, nPurchased);

                // These fields are set by name before StartUp so that the styles load under the
                // chosen edition.
                e.Set("m_sForWhom", sForWhom);
                e.Set("m_nWhom", sWhom);
                e.Set("m_nFamily", "REVEAL_PLUS");
                e.StartUp();

                Styles wedding = e.R.MVStylesList.SingleOrDefault(s => s.InternalName == "Wedding_Bells");
                // bShown is true only if Wedding_Bells is listed and locked. In the OEMB case the
                // expected false also holds when the style is absent.
                Assert.Equal(bShown, wedding != null && wedding.IsLocked);
                // Both editions leave six styles unlocked, whether Wedding_Bells is kept as locked
                // or left out.
                Assert.Equal(6, e.R.MVStylesList.Count(s => !s.IsLocked));
            }
        }

        [Fact]
        public void CopyrightOpacityTravelsInTheColoursTopByte()
        {
            using (var e = new Engine())
            {
                // The background colour 0x00336699 has a zero top byte, and the opacity 0.5 goes
                // in as a separate argument.
                e.R.ApplyCopyrightInfo(1, "(c) Ann", 0xFFFFFFFF, "Arial", 0, new Rect(0.1, 0.8, 0.5, 0.1), 1, 0x00336699, 0.5);

                e.Coord.GetCopyrightInfo(out _, out _, out _, out _, out _, out _, out uint nPacked, out _, out _, out _, out _, out _);
                // The opacity is packed into the top byte of the colour: 0.5 times 255 is 127.5,
                // truncated to 127 (0x7F), giving 0x7F336699.
                Assert.Equal(0x7F336699u, nPacked);
                e.R.GetCopyrightInfo(out _, out _, out _, out _, out _, out Rect rc, out int nUseBg, out uint nBgColor, out double dOpacity);
                // When read back, the colour has its top byte forced to 0xFF, and the opacity
                // comes out as 127/255, about 0.498 rather than 0.5; hence the comparison to 6
                // places.
                Assert.Equal(0xFF336699u, nBgColor);
                Assert.Equal(127 / 255.0, dOpacity, 6);
                Assert.Equal(new Rect(0.1, 0.8, 0.5, 0.1), rc);
            }
        }

        [Fact]
        public void AFileOfNoKnownFormatIsRefused()
        {
            using (var e = new Engine())
            {
                string sText = e.Write("notes.jpg", System.Text.Encoding.ASCII.GetBytes("a text file, renamed"));
                // The .jpg name doesn't matter: the contents are text, so the load fails and the
                // id is left at -1.
                Assert.False(e.R.LoadPicSource(sText, out int nId, out _, out _, out _));
                Assert.Equal(-1, nId);

                // ThumbManager's quick load of a video marks music as unsupported.
                Assert.True(e.R.QuickloadVideo(e.Wav("song.wav", 1), e.R.UnsupportedFmt, out bool bSupported));
                Assert.False(bSupported);
            }
        }

        [Fact]
        public void SplitByShotsCutsAtTheShotsTheHighlightsUse()
        {
            using (var e = new Engine())
            {
                Assert.True(e.R.LoadVidSource(e.Avi("clip.avi", 10, 25), out int nVid, out _, out double dblDur, out _, out _, out _));
                Assert.Equal(10, dblDur, 3);
                // AnalyzeBeforeSplit: the video is analysed, then its shot boundaries are read (LoadShotBoundary).
                e.R.AnalyseHXVid(nVid);
                // AnalyseHXVid queues the analysis; IsMediaAnalyzedHX and the shot boundaries are
                // only ready after ticking to idle.
                e.TickUntilIdle();
                Assert.True(e.R.IsMediaAnalyzedHX(nVid, 0));
                // A 10-second clip yields boundaries at 0, 4 and 8 seconds, so its shots are 0–4,
                // 4–8 and 8–10.
                Assert.Equal(new[] { 0.0, 4, 8 }, Enumerable.Range(0, (int)e.R.GetShotBoundaryCount()).Select(i => { e.R.GetShotBoundaryInfo((uint)i, out double d); return d; }));

                // Shift+Include marks the shot under the play position.
                e.R.SetPreviewWndHandle((IntPtr)1);
                e.R.SetupPreviewHX(nVid, dblDur, 0);
                e.R.SeekPreviewToPosHX(5);
                // Position 5 falls between the boundaries at 4 and 8, so the mark in category 0
                // covers that whole shot, 4 to 8.
                e.R.DoHXShot(0);
                e.R.GetHXInfoByIdx(0, 0, out double dblStart, out double dblEnd);
                Assert.Equal(new[] { 4.0, 8 }, new[] { dblStart, dblEnd });

                // SplitVideo at each boundary inside the clip.
                e.R.SplitSourceToClips(nVid, 4, out double dblFirstEnd, out int nSecond);
                e.R.SplitSourceToClips(nSecond, 8, out _, out int nThird);
                e.R.GetVideoClipInfo(nSecond, out _, out dblStart, out dblEnd, out _);
                Assert.Equal(new[] { 4.0, 4, 8 }, new[] { dblFirstEnd, dblStart, dblEnd });
                e.R.GetVideoClipInfo(nThird, out _, out dblStart, out dblEnd, out _);
                // The third clip takes the rest of the source, 8 to the clip's 10-second end.
                Assert.Equal(new[] { 8.0, 10 }, new[] { dblStart, dblEnd });
            }
        }

        [Fact]
        public void NeutralPressClearsTheMarksUnderIt()
        {
            using (var e = new Engine())
            {
                e.R.LoadVidSource(e.Avi("clip.avi", 10, 25), out int nVid, out _, out double dblDur, out _, out _, out _);
                e.R.SetPreviewWndHandle((IntPtr)1);
                e.R.SetupPreviewHX(nVid, dblDur, 0);
                e.R.SeekPreviewToPosHX(1);
                e.R.DoHXBrief(0);
                e.R.SeekPreviewToPosHX(2);
                // A mark in category 0 is begun at 1 and a press with 3 is made at 2. The result
                // is one category-0 mark from 1 to 2 and none under 3.
                e.R.DoHXBrief(3);

                Assert.Equal(1u, e.R.GetHXInfoCount(0));
                e.R.GetHXInfoByIdx(0, 0, out double dblStart, out double dblEnd);
                Assert.Equal(new[] { 1.0, 2 }, new[] { dblStart, dblEnd });
                Assert.Equal(0u, e.R.GetHXInfoCount(3));
            }
        }

        /// <summary>GetCurrentAnalysisThumbnail asks with id 0 while the sources are analysed.</summary>
        [Fact]
        public void AnalysisDetailsNameEachSourceInTurn()
        {
            using (var e = new Engine())
            {
                e.R.LoadPicSource(e.Png("a.png", 64, 48), out int nPic, out _, out _, out _);
                e.R.LoadVidSource(e.Avi("clip.avi", 2, 25), out int nVid, out _, out _, out _, out _, out _);
                e.R.LoadMusSource(e.Wav("song.wav", 6), out int nMus, out _, out _, out _, out _, out _, out _, out _, out _, out _, out _);
                foreach (int nId in new[] { nPic, nVid, nMus })
                    e.Coord.AddMediaToCollection(nId, out _);
                e.R.OutputPath = Path.Combine(e.Dir, "movie.wmv");

                e.R.MakeMV4Save();
                var seen = new System.Collections.Generic.List<string>();
                // Ticks at most ten times while the engine is still analysing for save, asking
                // each time with id 0 which source is being worked on and recording id and type.
                for (int i = 0; i < 10 && e.R.EngineCurState == ENGINE_STATE.ANALYZING_MEDIA_FOR_SAVE; i++, e.Tick())
                {
                    int nId = 0;
                    e.R.GetAnalysisDetails(ref nId, out _, out _, out uint nType);
                    seen.Add(nId + ":" + nType);
                }
                // Distinct collapses repeated readings, so the test checks only the order: picture
                // with type 2, then video with 1, then music with 3.
                Assert.Equal(new[] { nPic + ":2", nVid + ":1", nMus + ":3" }, seen.Distinct());

                int nNone = 0;
                e.R.GetAnalysisDetails(ref nNone, out _, out _, out _);
                // Once analysis has left that state, asking with id 0 gives 0 back.
                Assert.Equal(0, nNone);
            }
        }

        /// <summary>
        /// A movie made for preview joins the batch with its own project (MakeTLForPlay's engine
        /// call; the rest of it needs the main window). MVSavingWin opens that project (the engine
        /// call of MVRTL.OpenProject, which names MessageBox) and saves the movie.
        /// </summary>
        [Fact]
        public void ShareKeepsAPicturesOwnDuration()
        {
            using (var e = new Engine())
            {
                e.R.LoadPicSource(e.Png("a.png", 64, 48), out int nPic, out _, out _, out _);
                // A minimum segment duration of 7 seconds is given to the only picture; with no
                // music, this sets the movie's length.
                e.R.SetImageMinSegDur(nPic, 7);
                e.Coord.AddMediaToCollection(nPic, out _);
                e.Coord.MakeMuveeForPreview(1, 0, out _);
                e.R.GetLastMadeMuveeProject(out string sProj);

                // The project written by the preview make is opened with the same 1 passed to the
                // make; nOpened of 1 shows it was accepted.
                e.Coord.OpenProject(sProj, out _, out _, 1, out int nOpened);
                Assert.Equal(1, nOpened);
                e.R.OutputPath = Path.Combine(e.Dir, "movie.wmv");
                e.R.MakeMV4Save();
                e.TickUntilIdle();

                e.R.GetImageMinSegDur(nPic, out double dblOwn);
                Assert.Equal(7, dblOwn);
                Assert.True(e.R.GetMVForPreviewDuration(out double dblMovie));
                // After reopening and saving, the picture still has 7 seconds of its own and the
                // movie is 7 seconds long.
                Assert.Equal(7, dblMovie);
            }
        }

        /// <summary>The share window hands the batch's sources to the burner tab (MVShare), a video with its TV system.</summary>
        [Theory]
        [InlineData(25, 1)]
        [InlineData(30, 0)]
        public void BatchSourcesCarryAVideosTvSystem(int nFps, int nTvSystem)
        {
            using (var e = new Engine())
            {
                e.R.LoadVidSource(e.Avi("clip.avi", 2, nFps), out int nVid, out _, out _, out _, out _, out _);
                e.Coord.AddMediaToCollection(nVid, out _);
                e.Coord.MakeMuveeForPreview(1, 0, out _);
                e.R.GetLastMadeMuveeProject(out string sProj);

                e.R.SelectBatchMuvee(sProj, 1, 0);
                e.R.EnumBatchSources();
                // The fifth out value goes into bVideo and the eighth into nHeight. For a video
                // source, nHeight holds the TV system, 1 at 25 fps and 0 at 30 fps, as the test
                // cases expect.
                e.R.GetBatchSrcInfo(0, out _, out _, out _, out _, out int bVideo, out _, out _, out int nHeight, out _, out _, out _);
                Assert.Equal(new[] { 1, nTvSystem }, new[] { bVideo, nHeight });
            }
        }

        /// <summary>btnSuperStyleSettings_Click's engine calls: read the parameters, set one, apply, read again.</summary>
        [Fact]
        public void SuperStyleKeepsTheValuesSet()
        {
            using (var e = new Engine())
            {
                e.StartUp();
                // Of the seven styles only Party_Lights is a super style, so its name is the one
                // the parameter calls use.
                Assert.Equal(new[] { "Party_Lights" }, e.R.MVStylesList.Where(s => s.IsSuper).Select(s => s.InternalName));

                e.R.GetStyleParameterCount("Party_Lights", out uint nCount);
                Assert.Equal(5u, nCount);
                // The type reported for parameter 1 is passed back unchanged, so SetStyleParam
                // only changes its value, to 3.
                e.R.GetStyleBasicParam(1, out uint nType, out _);
                e.R.SetStyleParam(1, nType, 3);
                e.R.ApplyStyleParams();

                // The count is read again before the slider read, as in the handler, so the values
                // come from the applied parameters.
                e.R.GetStyleParameterCount("Party_Lights", out _);
                e.R.GetStyleDiscreteSliderParam(1, out int nDefault, out int nSel, out int nMin, out int nMax, out _, out _, out _);
                // Default 2 and range 0 to 4 are unchanged, and the selected value shows the 3
                // that was set.
                Assert.Equal(new[] { 2, 3, 0, 4 }, new[] { nDefault, nSel, nMin, nMax });
            }
        }

        /// <summary>The music preview plays the trimmed part: a fifth of a second ends it.</summary>
        [Fact]
        public void MusicPreviewPlaysTheTrimmedPart()
        {
            using (var e = new Engine())
            {
                e.R.LoadMusSource(e.Wav("song.wav", 6), out int nMus, out _, out _, out _, out _, out _, out _, out _, out _, out _, out _);
                // Trimming the music to 1 through 1.2 seconds leaves 0.2 seconds to play.
                e.R.SetSourceClipTiming(nMus, 1, 1.2);
                e.R.SetupPreviewSrcMus(nMus);
                e.R.PlayPreviewSrcMus();
                // Sleeping 300 ms is longer than the 0.2-second trimmed part, so the single Tick
                // after it already finds the preview stopped and the engine back at IDLE.
                System.Threading.Thread.Sleep(300);
                e.Tick();

                Assert.True(e.R.PreviewStopped);
                Assert.Equal(ENGINE_STATE.IDLE, e.R.EngineCurState);
            }
        }

        /// <summary>MVMain.StartUp reads the launch count, the recent projects and whether the last session ended.</summary>
        [Fact]
        public void SettingsAndAnOpenSessionOutliveARestart()
        {
            // A new GUID gives each run its own project path, so GetMRUInfo(0) can only match the
            // entry this run adds.
            string sProj = Path.Combine(Path.GetTempPath(), "telviVel.Tests", Guid.NewGuid().ToString("N") + ".rvl");
            using (var first = new Engine())
            {
                first.R.GetAppLaunchCount(out uint nFirst);
                first.R.AddMRUToList(sProj);
                // The first session is still open: to the next start it ended without Shutdown.
                using (var second = new Engine())
                {
                    // The first engine is still undisposed when the second starts, so the second
                    // sees the last session as not ended properly.
                    second.R.IsLastExitOK(out bool bOK);
                    Assert.False(bOK);
                    second.R.GetAppLaunchCount(out uint nSecond);
                    // Each start raises the launch count by one, and the recent list keeps the
                    // entry added by the first engine.
                    Assert.Equal(nFirst + 1, nSecond);
                    Assert.Equal(sProj, second.R.GetMRUInfo(0));
                }
            }
            using (var third = new Engine())
            {
                // Both earlier engines were disposed before this one was created, and the last
                // exit now reads as OK.
                third.R.IsLastExitOK(out bool bOK);
                Assert.True(bOK);
            }
        }
    }
}
