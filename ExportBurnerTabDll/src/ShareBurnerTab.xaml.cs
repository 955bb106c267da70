/*
 * Runs a WPF tab that sets up and runs disc burning of a list of output files through the shared
 * engine object BurnerEngine.m_ExportBurnerTab. The engine holds the project state, and this
 * control keeps UI copies of it in its fields. Loading happens in stages: Loaded calls
 * InitEngineStep1, then a short timer runs InitEngineStep2 on a later tick, and the
 * m_bLoadedBurnerStep1/2 flags stop that work from repeating on later Loaded events. Callers push
 * durations, source files and outputs in through the public setters, and each change refreshes the
 * duration, size and free-space readouts. A save first calls CheckBeforeStartSave, which checks
 * the drive, the disc capacity and the temporary disk space and picks the temporary folder;
 * StartExporting then builds the project and starts the burn. While a modal progress dialog is
 * open, a half-second timer polls the engine, and the dialog's Closing handler decides whether to
 * cancel the burn and remove the temporary files.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Documents;
using System.Windows.Resources;
using System.Windows.Threading;
using System.IO;
using System.Runtime.InteropServices;
using System.Globalization;
using System.Threading;
using ExportBurnerTabDll.Properties;
using System.Collections;
using Toolbox;

namespace ExportBurnerTabDll
{
	public partial class ShareBurnerTab : System.Windows.Controls.UserControl
	{       
		/// <summary>
		/// Win32 call that returns, for the volume holding the given directory, the free bytes
		/// available to the caller, the total bytes and the total free bytes. CheckBeforeStartSave
		/// uses it to measure the root of a folder the user picked, and reads only the first out
		/// value.
		/// </summary>
		[DllImport("kernel32", EntryPoint="GetDiskFreeSpaceEx", CharSet=CharSet.Auto)]
		private static extern int GetDiskFreeSpaceEx(string lpDirectoryName, out ulong lpFreeBytesAvailable, out ulong lpTotalNumberOfBytes, out ulong lpTotalNumberOfFreeBytes);

		public void IsTabClass()
		{
		}

		/// <summary>
		/// The name is the caption of most later message boxes and is also passed to the custom
		/// not-enough-space box.
		/// </summary>
		public void SetProductName(string sName)
		{
			m_sProductName = sName;
		}

		/// <summary>
		/// Receives raw window messages. Only WM_DEVICECHANGE with a device-arrival or
		/// removal-complete code in wParam refreshes the capacity and free-space readouts, so
		/// inserting or removing a disc updates them. lParam is not read.
		/// </summary>
		public void WindowMessageProc(int msg, IntPtr wParam, IntPtr lParam)
		{
			if (WM_DEVICECHANGE == msg)
			{
				int devNotType = wParam.ToInt32();

				if (DBT_DEVICEARRIVAL == devNotType || DBT_DEVICEREMOVECOMPLETE == devNotType)
				{
					UpdateSpaceInfoSpaceAvailable();
				}
			}
		}

		public string GetFeatureLimitName()
		{
			return "DvdBurningAddOnLimit";
		}

		/// <summary>
		/// Combines two engine outputs. When the engine reports no feature limit (hasFeatureLimit
		/// other than 1), the result is true whatever nLimitLifted holds. Otherwise it is true only
		/// for nLimitLifted == 1, so any other value counts as not lifted.
		/// </summary>
		public bool IsLimitsLifted()
		{
			int nLimitLifted = 0;
			int hasFeatureLimit = 0;
			BurnerEngine.m_ExportBurnerTab.IsLimitsLifted(out nLimitLifted, out hasFeatureLimit);
			if (hasFeatureLimit == 1)
			{
				if (nLimitLifted == 1)
				{
					return true;
				}
				else
				{
					return false;
				}
			}
			else
			{
				// no limits apply to the tab UI
				return true;
			}
		}

		/// <summary>
		/// Same rule as IsLimitsLifted. Without a feature limit the answer is true; with one, only
		/// nPurchased == 1 gives true.
		/// </summary>
		public bool IsPurchased()
		{
			int nPurchased = 0;
			int hasFeatureLimit = 0;
			BurnerEngine.m_ExportBurnerTab.IsPurchased(out nPurchased, out hasFeatureLimit);
			if (hasFeatureLimit == 1)
			{
				if (nPurchased == 1)
				{
					return true;
				}
				else
				{
					return false;
				}
			}
			else
			{
				// The user is not required to purchase the tab UI
				return true;
			}
		}

		/// <summary>
		/// Passes the engine's add-on flag straight through; no local state is read or changed.
		/// </summary>
		public void GetAddonFlag(out UInt32 lFlag)
		{
			BurnerEngine.m_ExportBurnerTab.GetAddonFlag(out lFlag);
		}

		/// <summary>
		/// Only 1 is kept. Every other input, 2 and negatives included, is stored as 0. The value
		/// reaches the engine only when StartExporting calls SetAspectRatio.
		/// </summary>
		public void SetTalmedorAspectInfo(int nARInfo)
		{
			// 1: 4:3, 0: 16:9
			if (1 == nARInfo)
			{
				m_nAspectRatioType = nARInfo;
			}
			else
			{
				m_nAspectRatioType = 0;
			}
		}
		

		/// <summary>
		/// Stores the output count and keeps a reference to the caller's ArrayList itself, not a
		/// copy, so ClearTalmedorList and AddTalmedorFile later change that same list object. The
		/// frame preview is redrawn here only after InitEngineStep2 has run; before that,
		/// InitEngineStep1 draws it from these same fields.
		/// </summary>
		public void SetTotalTalmedorInfo(float fDur, int nTalmedorCount, ArrayList strmuveeNames)
		{
			m_nNumTalmedor = nTalmedorCount;
			m_talmedorList = strmuveeNames;
			// A changed duration, or a zero one, is pushed to the engine and refreshes the
			// readouts. Repeating the same non-zero value skips both. Example: 120.5 followed by
			// 120.5 refreshes once, while 0 followed by 0 refreshes both times.
			if(m_fTotalMvLength != fDur || fDur == 0.0f)
			{
				m_fTotalMvLength = fDur;
				BurnerEngine.m_ExportBurnerTab.SetTotalTalmedorDuration(fDur);
				UpdateImageVideoInfo();
				UpdateSpaceInfoSpaceAvailable();
			}

			if (m_bLoadedBurnerStep2 == true)
			{
				UpdateThemeFramePreview(nTalmedorCount, strmuveeNames);
			}

		}

		/// <summary>
		/// Stores the shorter duration that CheckBeforeStartSave tries when the full
		/// m_fTotalMvLength does not fit. Until a value above zero arrives, that trial is skipped.
		/// </summary>
		public void SetLongestTalmedorInfo(float fLength)
		{
			m_fTotalClipLength = fLength;			
		}
		

		/// <summary>
		/// Empties both the local list and the engine's list, keeping the two in step.
		/// AddSourceFile appends to both in the same order.
		/// </summary>
		public void ClearSourceList()
		{
			m_sourceList.Clear();		
			BurnerEngine.m_ExportBurnerTab.RemoveAllSourceFiles();
		}

		/// <summary>
		/// The engine receives only the path, the size or duration, the selection and the burnt
		/// state. The thumbnail, the height or TV system, the rotation and the video flag stay in
		/// m_sourceList, where the chooser window, DescribeSourceVideoTVSystem and the rotation
		/// step in StartExporting read them.
		/// </summary>
		public void AddSourceFile(string sSourceName, string sSourcePath, string sEnhanced_Thumb, string sProxyFile, Int64 llSizeDur, int lHeight_TVSystem, int nRotation, bool bIsVideo, bool bSelected, bool bBurnt)
		{
            SourceInfo sourceInfo = new SourceInfo(sSourceName, sSourcePath, sEnhanced_Thumb, llSizeDur, lHeight_TVSystem, nRotation, bIsVideo, bSelected, bBurnt);
			m_sourceList.Add(sourceInfo);
			BurnerEngine.m_ExportBurnerTab.AddSourceFile(sSourcePath, llSizeDur, bSelected, bBurnt);
		}

		/// <summary>
		/// UpdateSourceInfo sets the engine's burn-source flag from the include-source checkbox, so
		/// the readouts are refreshed here only when sources count toward the disc size.
		/// </summary>
		public void SourceFileChanged()
		{
			bool isSourceInBurn = BurnerEngine.m_ExportBurnerTab.GetBurnSourceFlag();
			if(isSourceInBurn == true)
			{
				UpdateImageVideoInfo();
				UpdateSpaceInfoSpaceAvailable();
			}
		}

		/// <summary>
		/// Folder used in place of the temporary burn folder when the save-only marker file exists.
		/// GetSaveFolder creates it on demand.
		/// </summary>
		public void SetSaveFolder(string sSaveFolder)
		{
			m_sOrgSaveFolder = sSaveFolder;
		}

		/// <summary>
		/// Returns false to stop the save, and true once the disc and a temporary folder are ready.
		/// The drive and media check runs first, with the overwrite prompt. Then the disc capacity
		/// is compared with the output estimate plus sources, and then the free temporary space
		/// with three times the estimate plus sources. Each size check first tries the shorter
		/// duration from SetLongestTalmedorInfo before asking the user, and the engine duration is
		/// set back to m_fTotalMvLength after each trial. StoreSaveSettings runs only on the
		/// success path.
		/// </summary>
		public bool CheckBeforeStartSave()
		{
			if (!CheckDeviceAndMedia(true))
			{
				return false;
			}

			// The disc fits only if its capacity is strictly greater than the total, so a total
			// equal to the capacity also counts as too large.
			ulong mediaCapacity = BurnerEngine.m_ExportBurnerTab.GetMediaCapacity();
			ulong totalFileSize = BurnerEngine.m_ExportBurnerTab.GetEstimateFileSize() + BurnerEngine.m_ExportBurnerTab.GetTotalSourceSize();

			Toolbox.Utils.MVLOG("Media Cap = " + mediaCapacity);
			Toolbox.Utils.MVLOG("Total file size = " + totalFileSize);

			if (mediaCapacity <= totalFileSize)
			{
				// in the rare case that the user has bumped the talmedor duration causing the space to be larger than original
				// and talmedor still fits due to minimum duration being larger than actual duration cut into
				bool allowDurationResize = false;
				// Switches the engine to the shorter duration just long enough to read its size
				// estimate. If that smaller total fits, the disc check passes with no prompt. The
				// call after the comparison restores the full duration either way.
				if (m_fTotalClipLength > 0.0f)
				{
					BurnerEngine.m_ExportBurnerTab.SetTotalTalmedorDuration(m_fTotalClipLength);
					ulong talmedorWithoutCredits = BurnerEngine.m_ExportBurnerTab.GetEstimateFileSize() + BurnerEngine.m_ExportBurnerTab.GetTotalSourceSize();
					if (mediaCapacity > talmedorWithoutCredits)
					{
						allowDurationResize = true;
					}
					BurnerEngine.m_ExportBurnerTab.SetTotalTalmedorDuration(m_fTotalMvLength);
				}

				if (allowDurationResize == false)
				{
					if (ChkBoxBurn2Disk.IsChecked == true)
					{
						//The "include source" option is preset
						//open source choose window to let user select the source to save
						ulong sourceSize = BurnerEngine.m_ExportBurnerTab.GetTotalSourceSize();
						// The size without sources, that is the output estimate alone.
						ulong talmedorSize = totalFileSize - sourceSize;			
						Toolbox.Utils.MVLOG("Source size = " + sourceSize);
						Toolbox.Utils.MVLOG("talmedor size = " + talmedorSize);

						// Example: a 4.7 GB capacity, a 4.2 GB output estimate and 1 GB of sources
						// give a 5.2 GB total and a 4.2 GB output-only size, so the chooser opens
						// to let the user drop sources. With a 5 GB estimate the output alone does
						// not fit, and the not-enough-space message ends the save.
						if (mediaCapacity >= talmedorSize)
						{
							Toolbox.Utils.MVLOG("Open Choose Source Win");
							ChooseSourceWin chooseSourceWin = new ChooseSourceWin();
							// The chooser receives this control's own SourcesList object rather
							// than a copy. StartExporting later burns only the entries whose
							// BSelected is set.
							chooseSourceWin.ListofSources = m_sourceList;
							chooseSourceWin.ListBoxSources.ItemsSource = chooseSourceWin.ListofSources;

							Dialog ownerWindow = VisualTreeWalker.FindVisualParent<Dialog>(this);
							if (ownerWindow != null)
							{
								chooseSourceWin.Owner = ownerWindow;
								chooseSourceWin.WindowStartupLocation = WindowStartupLocation.CenterOwner;
							}
							else
							{
								chooseSourceWin.WindowStartupLocation = WindowStartupLocation.CenterScreen;
							}

							// Modal: execution resumes only when the chooser closes, and
							// bIsCancelled then decides between aborting and continuing.
							chooseSourceWin.ShowDialog();		
							//user cancelled the source choosing, return back to Share Tab
							if (chooseSourceWin.bIsCancelled == true)
							{
								return false;
							}
							UInt64 chosenSize = chooseSourceWin.UlFileSize;

							// Only the used and free readouts change here, based on the size the
							// chooser reports.
							UpdateSpaceAvailableUI(mediaCapacity, chosenSize);

						}
						else
						{
							//not enough space even we exclude the source, message box returns
							MessageBox.Show(Properties.Resources.ShareBurnerTabNotEnoughDiscSpaceMessageBoxMessage, Properties.Resources.ShareBurnerTabNotEnoughDiscSpaceMessageBoxTitle);
							return false;
						}		
					}
					else
					{
						//The "include source" option is not preset
						//directly prompt message box to reminder user to replace the disc and talmedor will include all source images
						//we won't clear burn source list to allow UI going back to previous state
						
						MessageBox.Show(Properties.Resources.ShareBurnerTabNotEnoughDiscSpaceMessageBoxMessage, Properties.Resources.ShareBurnerTabNotEnoughDiscSpaceMessageBoxTitle);
						return false;
					}
				}
			}

			// The engine creates its default temporary folder and reports its path. That path
			// stays in use unless the space check below replaces it.
			BurnerEngine.m_ExportBurnerTab.CreateSaveFolder();
			m_sSaveFolder = BurnerEngine.m_ExportBurnerTab.GetSaveFolder();

			//check the sum of total file size, needed burn temp files and source itself
			//the needed burn disc temp files = talmedor needed size + extracted file for burning
			//now the extracted files has the same size as talmedor needed size
			ulong burningFileSize = BurnerEngine.m_ExportBurnerTab.GetEstimateFileSize();
			//3 times the estimated size
			burningFileSize *= 3;



			// Example: a 1.2 GB estimate and 300 MB of sources need 1.2 × 3 + 0.3 = 3.9 GB of free
			// space.
			burningFileSize +=BurnerEngine.m_ExportBurnerTab.GetTotalSourceSize();

			// Free space is measured first on the drive of the Windows system directory, wherever
			// the folder in m_sSaveFolder lies.
			string installedPath = System.Environment.SystemDirectory;		
			DriveInfo myDrive = new DriveInfo(installedPath);			

			ulong freeSpace = (ulong)myDrive.AvailableFreeSpace;
			Toolbox.Utils.MVLOG("System free space = " + freeSpace);
			Toolbox.Utils.MVLOG("Total needed space = " + burningFileSize);	

			// If not enough space in system drive
			// look for another drive or let the user choose another folder

			if (freeSpace < burningFileSize)
			{
				// in the rare case that the user has bumped the talmedor duration causing the space to be larger than original
				// and talmedor still fits due to minimum duration being larger than actual duration cut into
				bool allowDurationResize = false;
				// Same shorter-duration trial as for the disc, with the estimate tripled to match
				// burningFileSize.
				if (m_fTotalClipLength > 0.0f)
				{
					BurnerEngine.m_ExportBurnerTab.SetTotalTalmedorDuration(m_fTotalClipLength);
					ulong talmedorWithoutCredits = BurnerEngine.m_ExportBurnerTab.GetEstimateFileSize()*3 + BurnerEngine.m_ExportBurnerTab.GetTotalSourceSize();
					if (freeSpace > talmedorWithoutCredits)
					{
						allowDurationResize = true;
					}
					BurnerEngine.m_ExportBurnerTab.SetTotalTalmedorDuration(m_fTotalMvLength);
				}


				if (allowDurationResize == false)
				{

					//see if we can find another drive with enough free space for this burning
					bool bFoundBurnFolder = false;
					// Takes the first ready fixed drive, in GetDrives order, whose free space is
					// strictly greater than the need. Its root becomes the base for a new
					// timestamped subfolder. Removable, network and not-ready drives are skipped.
					foreach(DriveInfo tmpInfo in DriveInfo.GetDrives())
					{
						if(tmpInfo.IsReady == true && tmpInfo.DriveType == DriveType.Fixed)
						{
							if((ulong)tmpInfo.AvailableFreeSpace > burningFileSize)
							{
								bFoundBurnFolder = true;
								m_sSaveFolder = tmpInfo.RootDirectory.ToString();
							
								Toolbox.Utils.MVLOG("Drive " + m_sSaveFolder + " used for saving burning temp files");
								Toolbox.Utils.MVLOG("Free space on drive is " + tmpInfo.AvailableFreeSpace);

								// Failing to create the subfolder ends the save;
								// SetNewFolderToEngine has already shown the message.
								if (SetNewFolderToEngine() == false)
								{
									return false;
								}
								break;

							}		
						}
					}
               
					//Not Found, let the user choose another folder
					if(bFoundBurnFolder == false)
					{       
						// Deficit shown to the user. Example: 3.9 GB needed with 1.4 GB free asks
						// for 2.5 GB more. Free space is read again here rather than taken from
						// freeSpace.
						ulong freeReqSpace = burningFileSize - (ulong)myDrive.AvailableFreeSpace;
						int ret = ShowMessageBox(freeReqSpace);

						// 0: cancelled, 1: new location chosen
						while (ret == 0 || ret == 1)
						{
							//after setting new save path, we need to check if the new drive fits the need to burn files
							string targetRootDir = Path.GetPathRoot(m_sSaveFolder);
							ulong freeSizeAvailable;
							ulong totalNumOfBytes;
							ulong totalNumOfFreeBytes;
							// Measures the volume of the chosen folder's root, which now includes
							// the timestamped subfolder, and compares only the bytes available to
							// the caller. A volume with enough space ends the loop with ret still
							// 0 or 1, so the ret == 2 test below lets the save go on.
							GetDiskFreeSpaceEx(targetRootDir, out freeSizeAvailable, out totalNumOfBytes, out totalNumOfFreeBytes);
							if (freeSizeAvailable >= burningFileSize)
							{
								//this volume available, go ahead
								break;
							}
							else
							{
								//this volume not available, will give user warning and prompt to choose new folder again
								freeReqSpace = burningFileSize - freeSizeAvailable;								
								// Each retry shows the new deficit for that volume and may change
								// m_sSaveFolder again. The loop repeats until a volume fits or
								// ShowMessageBox returns a value other than 0 or 1.
								ret = ShowMessageBox(freeReqSpace);									
							}
						}

						// 2: don't save
						if (ret == 2)
						{
							// Also reached when SetNewFolderToEngine failed inside ShowMessageBox,
							// which turns its result into 2.
							return false;
						}
					}
				}
			}

			// Reached when both space checks passed, when the shorter duration fit, or once a
			// folder with enough space was settled.
			BurnerEngine.m_ExportBurnerTab.StoreSaveSettings();       
			return true;
		}

		/// <summary>
		/// Shows the custom not-enough-space box with the deficit and the current folder, and
		/// returns its result. A return of 1 means the user picked a folder, which is applied
		/// through SetNewFolderToEngine; 2 replaces it when that setup fails; any other value is
		/// the box's own.
		/// </summary>
		public int ShowMessageBox(ulong uSpace)
		{
			// Example: 157,286,400 bytes is 150.0 MB. One decimal is kept, and there is no space
			// before the unit.
			double dSpaceMB = uSpace/(1024.0*1024.0);
			string suSpaceStr = string.Format("{0:0.0}", dSpaceMB) + "MB";

			CustMessageBox noSpaceMsg = new CustMessageBox(Properties.Resources.ShareBurnerTabNotEnoughSpaceTextFormat(suSpaceStr), m_sProductName);
			Dialog ownerWindow = VisualTreeWalker.FindVisualParent<Dialog>(this);
			if (ownerWindow != null)
			{
				noSpaceMsg.Owner = ownerWindow;
				noSpaceMsg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			}
			else
			{
				noSpaceMsg.WindowStartupLocation = WindowStartupLocation.CenterScreen;
			}
			noSpaceMsg.SetProductName(m_sProductName);
			// Seeds the box with the current temporary folder. CurrentFolderPath is read back only
			// when the box returns 1.
			noSpaceMsg.CurrentFolderPath = m_sSaveFolder;
			noSpaceMsg.ShowDialog();
                
			int ret = noSpaceMsg.GetReturnValue();
			// 1: new location chosen
			if (ret == 1)
			{
				m_sSaveFolder = noSpaceMsg.CurrentFolderPath;
				if (SetNewFolderToEngine() == false)
				{
					ret = 2;
				}
			}

			return ret;
		}

		/// <summary>
		/// Moves the temporary burn folder. The engine deletes its current save folder, a
		/// tmpBurnFiles_ subfolder named with the current tick count in hex is appended to
		/// m_sSaveFolder, and that path is sent to the engine and created on disk. On entry
		/// m_sSaveFolder must hold the chosen base folder; afterwards it holds the full subfolder
		/// path. When directory creation throws a SystemException, a message is shown and false is
		/// returned, and the engine keeps the new path.
		/// </summary>
		bool SetNewFolderToEngine()
		{
			//folder changed,clean up the original ones first
			BurnerEngine.m_ExportBurnerTab.DeleteSaveFolder();

			// create sub folder saving all burning temp files
			string timestamp = "tmpBurnFiles_" + String.Format("{0:x}", DateTime.Now.Ticks);
			// Example: base D:\ with ticks 0x8D1A2B3C4D5E6F7 gives
			// D:\tmpBurnFiles_8d1a2b3c4d5e6f7, because {0:x} writes lowercase hex with no prefix.
			m_sSaveFolder = Path.Combine(m_sSaveFolder, timestamp);

			// The engine gets the path before the directory exists, so the creation below must
			// succeed before anything is written there.
			BurnerEngine.m_ExportBurnerTab.SetSaveFolder(m_sSaveFolder);
			try
			{
				Directory.CreateDirectory(m_sSaveFolder);
			}
			catch(SystemException)
			{
				MessageBox.Show("Failed to create directory", m_sProductName);
				return false;
			}
			return true;
		}

		public void GetSaveSettingsFile(out string sPath)
		{
			sPath = BurnerEngine.m_ExportBurnerTab.GetSaveSettingsFile();			
		}

		public void GetSaveExtension(out string sExtension)
		{
			BurnerEngine.m_ExportBurnerTab.GetTalmedorExtension(out sExtension);
		}

		public void GetWriterCLSID(out String sWriterCLSID)
		{
            sWriterCLSID = "{56DC174B-9BFB-479A-A2DB-E56C04588D84}";
        }
		
		/// <summary>
		/// Returns the folder the output is written to. With the save-only marker file present,
		/// that is m_sOrgSaveFolder, created if missing. Otherwise it is the temporary folder
		/// settled by CheckBeforeStartSave. bArchive is always false.
		/// </summary>
		public void GetSaveFolder(out String sSaveFolder, out bool bArchive)
		{
			bArchive = false;
			if (File.Exists(BURN_SAVEONLY))
			{
				if (!Directory.Exists(m_sOrgSaveFolder))
				{
					try
					{
						Directory.CreateDirectory(m_sOrgSaveFolder);
					}
					catch(SystemException)
					{
						MessageBox.Show("Failed to create directory", "telviVel");
						// If creating the folder fails, the output goes to drive C instead.
						sSaveFolder = "C:";
						return;
					}
				}
				sSaveFolder = m_sOrgSaveFolder;
				return;
			}
			sSaveFolder = m_sSaveFolder;
			return;
		}

		/// <summary>
		/// Has the engine delete its current save folder, the same cleanup used when a burn is
		/// cancelled.
		/// </summary>
		public void ClearUnsavedTalmedor()
		{
			BurnerEngine.m_ExportBurnerTab.DeleteSaveFolder();
		}

		/// <summary>
		/// Clears the list object last handed in by SetTotalTalmedorInfo, so the caller's ArrayList
		/// is emptied too.
		/// </summary>
		public void ClearTalmedorList()
		{
			m_talmedorList.Clear();
		}
		
		public void AddTalmedorFile(String sTalmedorPath)
		{
			m_talmedorList.Add(sTalmedorPath);
		}

		/// <summary>
		/// Builds the engine project from the UI and queues each output. When the include-source
		/// box is checked, it also queues each selected source, then starts the burn. If the drive
		/// or media is not ready, a one-second timer retries through UpdateWaitDiscTimer instead of
		/// burning now. Once started, the modal progress dialog blocks here until the burn ends or
		/// is cancelled, while m_progressTimer updates it.
		/// </summary>
		public void StartExporting()
		{
			CreateBurnerProject();

			// add the saved muvees to the project
			int nTalmedorCount = m_talmedorList.Count;
			// With no outputs nothing is queued or burned, although CreateBurnerProject has
			// already pushed the UI settings to the engine.
			if(0 >= nTalmedorCount)
			{
				return;
			}

			for(int i =0; i<nTalmedorCount; i++)
			{
				// The format is read on every pass. DivX entries are added with the null media
				// type, and every other format with the CD-R media type.
				ExportBurnerTabLib._MVBURNER_BURNER_FORMAT fmt = BurnerEngine.m_ExportBurnerTab.GetBurnerFormat();
				if (fmt == ExportBurnerTabLib._MVBURNER_BURNER_FORMAT.MVBURNER_BURNER_FORMAT_DIVX)
				{
					BurnerEngine.m_ExportBurnerTab.AddBurnerFile(m_talmedorList[i].ToString(),
						ExportBurnerTabLib._MVBURNER_MEDIA_TYPE.MVBURNER_MEDIA_NULL,
						m_tvSys,
						"",
						0);
				}
				else
				{
					BurnerEngine.m_ExportBurnerTab.AddBurnerFile(m_talmedorList[i].ToString(),
						ExportBurnerTabLib._MVBURNER_MEDIA_TYPE.MVBURNER_MEDIA_CDR,
						m_tvSys,
						"",
						0);
				}
			}

			// Marker file: while it exists, the engine gets SetBurnToDisc(false) before the burn
			// starts.
			if (File.Exists(BURN_TOHDD))
			{            
				BurnerEngine.m_ExportBurnerTab.SetBurnToDisc(false);                            
			}

			// Sources are queued after all outputs, in m_sourceList order, and only those marked
			// selected.
			if (ChkBoxBurn2Disk.IsChecked == true)
			{				
				foreach(SourceInfo sourceInfo in m_sourceList)
				{
					if (sourceInfo.BSelected)
					{
						string sPath = sourceInfo.StrSourcePath;

						// Only still images with a positive rotation are rotated. The engine
						// returns the rotated file's path, which replaces the original in the
						// queue. Videos keep their path whatever NRotation holds.
						if (!sourceInfo.BIsVideo && sourceInfo.NRotation > 0)
						{
							sPath = BurnerEngine.m_ExportBurnerTab.RotatePic(sPath, sourceInfo.NRotation);
						}
						BurnerEngine.m_ExportBurnerTab.AddBurnerFile(sPath,
                            ExportBurnerTabLib._MVBURNER_MEDIA_TYPE.MVBURNER_MEDIA_NULL, 
                            m_tvSys,
							"",
							0);
					}
				}
			}

            // Aspect ratio from SetTalmedorAspectInfo, either 1 or 0.
            BurnerEngine.m_ExportBurnerTab.SetAspectRatio(m_nAspectRatioType);   


			// No overwrite prompt is shown here, because CheckBeforeStartSave already asked. Any
			// earlier Tick subscription is removed first, so the timer keeps a single handler.
			if (CheckDeviceAndMedia(false) == false)
			{
				m_WaitDiscTimer.Tick -= UpdateWaitDiscTimer;
				m_WaitDiscTimer.Tick += UpdateWaitDiscTimer;
				m_WaitDiscTimer.Interval = new System.TimeSpan(0, 0, 0, 0, 1000);
				// UpdateWaitDiscTimer stops the timer before rechecking and does not restart it,
				// so this gives one retry a second later. If the retry also fails, the error
				// message is shown again and no burn starts.
				m_WaitDiscTimer.Start();
				return;
			}
			
			// Set before StartBurn so that a suspend notification arriving during the burn cancels
			// it in m_progressDialog_SystemSuspending.
			m_bBurningInProgress = true;
			bool bFromHDD = false;
			// Marker file: while it exists, StartBurn receives true, and the Closing handler keeps
			// the temporary folder afterwards.
			if (File.Exists(BURN_FROMHDD))
			{
				bFromHDD = true;
			}
			BurnerEngine.m_ExportBurnerTab.StartBurn(bFromHDD);
			m_progressTimer.Start();
			SetupBlockingProgressBar(Properties.Resources.ShareBurnerTabBlockingProgressBarMessage);
			// ShowDialog blocks until the progress dialog closes. The dispatcher timer still ticks
			// inside the dialog's message loop, which is how UpdateProgressTimer runs in the
			// meantime.
			m_progressDialog.ShowDialog();
		}

        public void LogUsageProfile(uint nTalmedorCount, string bstFilePath)
        {
            BurnerEngine.m_ExportBurnerTab.LogUsageProfile(nTalmedorCount, bstFilePath);
        }

        /// <summary>
        /// Changes the culture of every later Properties.Resources lookup. Strings already copied
        /// into fields at construction, such as PALDESC and the tooltip texts, keep their old
        /// language.
        /// </summary>
        public void SetResourcesCulture(CultureInfo ci)
        {
            Properties.Resources.Culture = ci;
        }

        /// <summary>
        /// Value 1 blocks DVD and value 2 blocks VCD, so 3 blocks both. Bits can only turn blocking
        /// on, never off, and they take effect only if set before InitEngineStep2 fills the
        /// disc-type combo.
        /// </summary>
        public void SetBlockFeatureList(uint uBlock)
        {
            // bit 1: DVD
            if ((uBlock & 1u) != 0)
            {
                m_bBlockDVD = true;
            }
            // bit 2: VCD
            if ((uBlock & 2u) != 0)
            {
                m_bBlockVCD = true;
            }
        }
		//Timers
		DispatcherTimer m_initTimer = new DispatcherTimer();		
		/// <summary>
		/// Polls the engine every 500 ms during a burn. It is set up in SetupProgressTimer and
		/// stopped when the progress dialog closes or the system suspends.
		/// </summary>
		DispatcherTimer m_progressTimer = new DispatcherTimer();
		/// <summary>
		/// -1 means no shorter duration is known, which disables the shorter-duration trials in
		/// CheckBeforeStartSave.
		/// </summary>
		float m_fTotalClipLength = -1f;
		/// <summary>
		/// One-shot delayed retry of StartExporting's device check; see UpdateWaitDiscTimer.
		/// </summary>
		DispatcherTimer m_WaitDiscTimer = new DispatcherTimer();

		/// <summary>
		/// Local mirror of the engine's source list that also carries display data. AddSourceFile
		/// fills it and ClearSourceList empties it.
		/// </summary>
		SourcesList m_sourceList = new SourcesList();//stores source file names in the old project
		/// <summary>
		/// ThemeNames entries in engine order, so each entry's Index is the engine's theme index.
		/// GetThemeIndex searches it by display name.
		/// </summary>
		System.Collections.ArrayList themeList = new System.Collections.ArrayList();//stores the <themeName, index> pair
		/// <summary>
		/// Output paths queued for burning. SetTotalTalmedorInfo may replace it with the caller's
		/// list.
		/// </summary>
		System.Collections.ArrayList m_talmedorList = new System.Collections.ArrayList();
		/// <summary>
		/// Base height of the preview frames. Frame widths are 80/66 of it, and the frame size sent
		/// to the engine is 4/3 of it wide.
		/// </summary>
		double defaultThemeFrameHeight = 17.2;//default is the NTSC theme frame
		double defaultThemeFrameMargin = 0.5;
		Size defaultThemeFrameLabelSize = new Size(36.2, 7);

		/// <summary>
		/// Custom background path. Empty means the theme's own preview image is shown and null is
		/// sent to the engine.
		/// </summary>
		string strThemeBackgroundPath = "";
		string strDiscTitleFont = "";
		string strLabelTextFont = "";
		/// <summary>
		/// Log font names set by SetTitleFont and SetLabelFont. Only these go to the engine; the
		/// family names above style the preview.
		/// </summary>
		string _strDiscTitleLogFont = "";
		string _strLabelTextLogFont = "";
		/// <summary>
		/// -1 until the engine's theme font values arrive. A size at or below zero falls back to 3
		/// in the preview.
		/// </summary>
		int intTitleFontSize = -1;
		int intTitleFontWeight = -1;
		int intTitleFontAlign = -1;
		int intLabelFontSize = -1;
		int intLabelFontWeight = -1;
		int intLabelFontAlign = -1;
		string strSelectedFramePath = "";

        /// <summary>
        /// Caption of most message boxes in this control; SetProductName replaces it.
        /// </summary>
        private string m_sProductName = "talmedor Reveal";

		int m_nSelectedThemeIndex;
		/// <summary>
		/// Defaults to 0, so the first recording device is selected when InitEngineStep2 fills the
		/// combo.
		/// </summary>
		int m_nSelectedDeviceIndex;
		/// <summary>
		/// Output count last set by SetTotalTalmedorInfo. It decides how many preview frames get
		/// content and whether the next-page button shows.
		/// </summary>
		int m_nNumTalmedor=0;//the number of muvees have been done
		System.Globalization.NumberFormatInfo m_NumberFormatInfo;

        private bool m_bBlockVCD = false;
        private bool m_bBlockDVD = false;

		/// <summary>
		/// Set from the TV-system text each time CreateBurnerProject runs, then passed with every
		/// queued file.
		/// </summary>
		ExportBurnerTabLib._MVBURNER_TV_SYSTEM m_tvSys;
        

		// Blocking progree bar
		private Toolbox.BlockingProgressBar m_bProgBar = null;
		/// <summary>
		/// Mirrors the engine's terminated-by-error flag as of the last progress tick.
		/// </summary>
		bool m_bErrorBurn = false;
		/// <summary>
		/// Reset for each new progress dialog so that its window handle is sent to the engine once,
		/// on the first progress tick.
		/// </summary>
		bool m_bWinHandSet = false;

		/// <summary>
		/// Full output duration, restored to the engine after each shorter-duration trial.
		/// </summary>
		float m_fTotalMvLength = 0.0f;
		/// <summary>
		/// Texts shown in TxtTVSys. CreateBurnerProject maps them back to engine values, so both
		/// places depend on these exact strings.
		/// </summary>
		const string NTSCSYSTEM = "NTSC";
		const string PALSYSTEM = "PAL";
		const string UNKNOWNSYSTEM = "UNKNOWN";
		/// <summary>
		/// Init stage flags, advanced only by UpdateInitTimer. Once step 2 is set, the tab counts
		/// as fully initialised.
		/// </summary>
		bool m_bLoadedBurnerStep1 = false;
		bool m_bLoadedBurnerStep2 = false;

		/// <summary>
		/// True once the burn has ended for any reason (completion, cancellation, error or
		/// suspend); the Closing handler then skips its cancel prompt. False while a burn runs, so
		/// a close at that point is treated as a user request to stop.
		/// </summary>
		private bool m_isBurnTerminated = false;
		/// <summary>
		/// Last overall progress as a percentage from 0 to 100, divided by 100 for the bar.
		/// </summary>
		double m_dProgressPercent = 0.0;

		string PALDESC = Properties.Resources.ShareBurnerTabPALDescription;
		string NTSCDESC = Properties.Resources.ShareBurnerTabNTSCDescription;
		string TOOLTIPDVD = Properties.Resources.ShareBurnerTabComboDiscTypeToolTipDVD;
		string TOOLTIPVCD = Properties.Resources.ShareBurnerTabComboDiscTypeToolTipVCD;

		//file name for indicating to generate mpeg2 only and not burn
		const string BURN_SAVEONLY = "C:\\talmedorDebug\\burn_saveonly.txt";
		/// <summary>
		/// Further marker files, each tested with File.Exists at the moment it matters, so adding
		/// or removing a file takes effect at the next check. BURN_TOHDD leads to
		/// SetBurnToDisc(false), BURN_FROMHDD makes StartBurn get true, and either BURN_FROMHDD or
		/// BURN_DIRECTMPEG keeps the temporary folder after the dialog closes.
		/// </summary>
		const string BURN_TOHDD = "C:\\talmedorDebug\\burn_tohdd.txt";
		const string BURN_FROMHDD = "C:\\talmedorDebug\\burn_fromhdd.txt";
		const string BURN_DIRECTMPEG = "C:\\talmedorDebug\\burn_directmpeg2.txt";
		int m_nAspectRatioType;
		// Device,Media change detecting code
		const int WM_DEVICECHANGE= 0x0219;
		/// <summary>
		/// Windows device-change event codes read from wParam in WindowMessageProc: device arrival
		/// and removal complete.
		/// </summary>
		const int DBT_DEVICEARRIVAL= 0x8000;
		const int DBT_DEVICEREMOVECOMPLETE= 0x8004;	
		/// <summary>
		/// Index of the chosen theme frame: the engine default after a theme load, or the value
		/// from SetThemeFrame.
		/// </summary>
		uint intSelectedThemeFrame = 0;
		/// <summary>
		/// Colors packed with red in the low byte, green in the next and blue in the third; see
		/// ConvertColorValueToBrush.
		/// </summary>
		uint uintTitleColor;
		uint uintLabelTextColor;
		bool bTitleFontStyle;
		bool bLabelFontStyle;
		/// <summary>
		/// Recreated for every burn by SetupBlockingProgressBar, and null before the first burn.
		/// </summary>
		Dialog m_progressDialog = null;
		/// <summary>
		/// True from just before StartBurn in StartExporting until the dialog starts closing or the
		/// burn is cancelled. It gates the suspend handler.
		/// </summary>
		bool m_bBurningInProgress = false;
		/// <summary>
		/// Folder from SetSaveFolder, used only in save-only mode.
		/// </summary>
		string m_sOrgSaveFolder;
		/// <summary>
		/// Temporary burn folder: the engine's default after CreateSaveFolder, or a tmpBurnFiles_
		/// subfolder chosen by the space checks.
		/// </summary>
		string m_sSaveFolder;

		/// <summary>
		/// The number format is reused for every integer shown in the readouts.
		/// </summary>
		public ShareBurnerTab()
		{			
			this.InitializeComponent();
			m_NumberFormatInfo = new System.Globalization.NumberFormatInfo();
            m_NumberFormatInfo.NumberDecimalDigits = 2;		
		}
		
		/// <summary>
		/// Pushes the UI state into the engine just before files are queued: TV system, UI
		/// language, disc title, the selected theme with its title font, background, frame and
		/// label font, and the copy count. Themes are reloaded first, so the theme is selected
		/// again by looking up the combo's display name in themeList.
		/// </summary>
		private void CreateBurnerProject()
		{
			//set TV system
			string sTV = TxtTVSys.Text;
            // Example: "PAL" maps to the PAL system and "UNKNOWN" to the unknown one. Any other
            // text, an empty box included, maps to the unregistered value.
            switch (sTV)
            {
                case NTSCSYSTEM: m_tvSys = ExportBurnerTabLib._MVBURNER_TV_SYSTEM.MVBURNER_SYSTEM_NTSC; break;
                case PALSYSTEM: m_tvSys = ExportBurnerTabLib._MVBURNER_TV_SYSTEM.MVBURNER_SYSTEM_PAL; break;
                case UNKNOWNSYSTEM: m_tvSys = ExportBurnerTabLib._MVBURNER_TV_SYSTEM.MVBURNER_SYSTEM_UNKNOWN; break;
                default: m_tvSys = ExportBurnerTabLib._MVBURNER_TV_SYSTEM.MVBURNER_SYSTEM_UNREGISTERED; break;
            }
			
			BurnerEngine.m_ExportBurnerTab.SetTVSystem(m_tvSys);

			//set UI language
			BurnerEngine.m_ExportBurnerTab.SetLangID(System.Threading.Thread.CurrentThread.CurrentUICulture.ThreeLetterWindowsLanguageName);
			
			//set disc title
			string discTitleStr = HintedTxtBoxLabel.Text;
			// The title is read from the text box at this moment. Later edits reach the engine
			// only at the next CreateBurnerProject.
			BurnerEngine.m_ExportBurnerTab.SetDiscTitle(discTitleStr);

			//set theme
			BurnerEngine.m_ExportBurnerTab.LoadThemes();
			// Requires a selected theme, because SelectedIndex -1 would make the Items indexer
			// throw. The name maps back to the engine index, or -1 if it is not in themeList.
			int index = GetThemeIndex((string)ComboDiscTheme.Items[ComboDiscTheme.SelectedIndex]);			
			BurnerEngine.m_ExportBurnerTab.SetSelectedThemeAt(index);
			//LabelTextFont can't be empty, need to set it here to force set it if user didn't change label font
			if (_strLabelTextLogFont!=null && _strLabelTextLogFont.Trim()=="") _strLabelTextLogFont=null;
			// The title log font is whatever SetTitleFont last stored, empty if it was never
			// called.
			BurnerEngine.m_ExportBurnerTab.SetThemeFontTitle(_strDiscTitleLogFont, uintTitleColor, intTitleFontSize, bTitleFontStyle,
				intTitleFontWeight, intTitleFontAlign);
			//ThemeBackgroundFile can't be empty, need to set it here to force set it if user didn't change background
			if (strThemeBackgroundPath!=null && strThemeBackgroundPath.Trim()=="") strThemeBackgroundPath=null;
			BurnerEngine.m_ExportBurnerTab.SetThemeBackgroundFile(strThemeBackgroundPath);
			// Frame size example: 17.2 × 4 / 3 = 22.93, so the casts give 22 wide and 17 high;
			// both truncate.
			BurnerEngine.m_ExportBurnerTab.SetThemeFrameFile(strSelectedFramePath, (int)(defaultThemeFrameHeight * 4 / 3),
				(int)(defaultThemeFrameHeight));
			BurnerEngine.m_ExportBurnerTab.SetThemeFontLabel(_strLabelTextLogFont, uintLabelTextColor,
				intLabelFontSize, bLabelFontStyle, intLabelFontWeight, intLabelFontAlign);

			//set Copies
			UInt32 copy = (UInt32)(SpinNumCopies.Value);
			BurnerEngine.m_ExportBurnerTab.SetBurnCopies(copy);
		}

		/// <summary>
		/// Returns true only if the engine reports the device and media ready and compatible and,
		/// when bOverWriteMsg is true, the disc is blank or the user agrees to overwrite it. Each
		/// failed engine check shows its error through ShowErrorMessage before returning false.
		/// With bOverWriteMsg false, no blank check is made.
		/// </summary>
		private bool CheckDeviceAndMedia(bool bOverWriteMsg)
		{
			ExportBurnerTabLib._MVBURNER_ERROR nr = ExportBurnerTabLib._MVBURNER_ERROR.MVBURNER_ERROR_NO_ERROR;
			int nSuccess = BurnerEngine.m_ExportBurnerTab.IsDeviceAndMediaReady();
			if (nSuccess == 0)
			{
				//see what error occurred
				nr = BurnerEngine.m_ExportBurnerTab.GetLastErrorCode();
				ShowErrorMessage((int)nr);
				return false;
			} 
	
			int nCompatible = BurnerEngine.m_ExportBurnerTab.IsDeviceAndMediaCompatible();
			if (nCompatible == 0)
			{
				//see what error occurred
				nr = BurnerEngine.m_ExportBurnerTab.GetLastErrorCode();
				ShowErrorMessage((int)nr);
				return false;
			}

			//check whether the burning media is blank

			if (bOverWriteMsg == true)
			{
			
				// Any state other than blank-yes, unknown included, leads to the overwrite prompt.
				ExportBurnerTabLib._MVBURNER_MEDIA_BLANK_STATE re =ExportBurnerTabLib._MVBURNER_MEDIA_BLANK_STATE.MVBURNER_BLANK_UNKNOWN;
				re = BurnerEngine.m_ExportBurnerTab.IsMediaBlank();

				if (re != ExportBurnerTabLib._MVBURNER_MEDIA_BLANK_STATE.MVBURNER_BLANK_YES)
				{
					//the burning disc is not blank, warn users
					YesNoMessageWindow overWriteMsg =new YesNoMessageWindow(Properties.Resources.ShareBurnerTabDiscNotEmptyMessageeBoxMessage);
					Dialog ownerWindow = VisualTreeWalker.FindVisualParent<Dialog>(this);
					if (ownerWindow != null)
					{
						overWriteMsg.Owner = ownerWindow;
						overWriteMsg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
					}
					else
					{
						overWriteMsg.WindowStartupLocation = WindowStartupLocation.CenterScreen;
					}

					overWriteMsg.ShowDialog();

					// Only the OK choice proceeds; closing the prompt any other way stops the
					// save.
					if (overWriteMsg.closedState != (int)YesNoMessageWindow.enClosedState.adsOK)
					{
						return false;
					}
					else
						return true;
				}
			}
			return true;
		}

		/// <summary>
		/// Maps engine error codes to messages. For no-medium and not-blank, EjectMedia is called
		/// before the message. NO_ERROR shows nothing, and unrecognised codes show a generic text
		/// that includes the numeric code.
		/// </summary>
		private void ShowErrorMessage(int nErrorCode)
		{
			switch (nErrorCode)
            {
                case (int)ExportBurnerTabLib._MVBURNER_ERROR.MVBURNER_ERROR_DEVICE_BUSY:
					MessageBox.Show(Properties.Resources.ShareBurnerTabDeviceBusyMessageBoxMessage, m_sProductName);
					break;
                case (int)ExportBurnerTabLib._MVBURNER_ERROR.MVBURNER_ERROR_NO_MEDIUM:
					BurnerEngine.m_ExportBurnerTab.EjectMedia((int)ExportBurnerTabLib._MVBURNER_END_OF_BURN.MVBURNER_EOB_OPEN_MANUAL);
					MessageBox.Show(Properties.Resources.ShareBurnerTabNoMediaMessageBoxMessage, m_sProductName);
					break;						
                case (int)ExportBurnerTabLib._MVBURNER_ERROR.MVBURNER_ERROR_NOT_DVD_BURNER:
					MessageBox.Show(Properties.Resources.ShareBurnerTabNotDVDBurnerMessageBoxMessage, m_sProductName);
					break;	
                case (int)ExportBurnerTabLib._MVBURNER_ERROR.MVBURNER_ERROR_MEDIA_NOT_BLANK:
					BurnerEngine.m_ExportBurnerTab.EjectMedia((int)ExportBurnerTabLib._MVBURNER_END_OF_BURN.MVBURNER_EOB_OPEN_MANUAL);
					MessageBox.Show(Properties.Resources.ShareBurnerTabMediaNotBlankMessageBoxMessage, m_sProductName);
					break;						
                case (int)ExportBurnerTabLib._MVBURNER_ERROR.MVBURNER_ERROR_MEDIA_NOT_WRITABLE:
					MessageBox.Show(Properties.Resources.ShareBurnerTabMediaNotWritableMessageBoxMessage, m_sProductName);
					break;		
                case (int)ExportBurnerTabLib._MVBURNER_ERROR.MVBURNER_ERROR_NOT_COMPATIABLE:
					MessageBox.Show(Properties.Resources.ShareBurnerTabMediaNotCompatibleMessageBoxMessage, m_sProductName);
					break;
                case (int)ExportBurnerTabLib._MVBURNER_ERROR.MVBURNER_ERROR_NO_ERROR:
					break;
				default:
					MessageBox.Show(Properties.Resources.ShareBurnerTabUnknownErrorMessageBoxMessageFormat(nErrorCode), m_sProductName);
					break;
			}
		}

		/// <summary>
		/// Refreshes the source-size readout and shows the engine's current total duration, cut to
		/// whole seconds by the cast.
		/// </summary>
		private void UpdateImageVideoInfo()
		{		
			UInt32 nVideoSec = (UInt32)(BurnerEngine.m_ExportBurnerTab.GetTotalTalmedorDuration());
			
			UpdateSourceInfo();			
			TxtSpaceInfoDuration.Text = SecondsToTimeStr(nVideoSec);
		}

		/// <summary>
		/// Sets the engine's burn-source flag from the include-source checkbox and shows the source
		/// total: whole megabytes above 1 MiB, whole kilobytes above 1 KiB. Example: 5,000,000
		/// bytes shows 4 MB, and 3,000 bytes shows 2 KB.
		/// </summary>
		private void UpdateSourceInfo()
		{
			string strText=string.Empty;

			if(ChkBoxBurn2Disk.IsChecked == true)
			{
				// the source  need to burn to disc
				BurnerEngine.m_ExportBurnerTab.SetBurnSourceFlag(true);
				UInt64 sourceSize = BurnerEngine.m_ExportBurnerTab.GetTotalSourceSize();				
				if( sourceSize > 1024 * 1024)
				{
					UInt64 sourceMB = sourceSize / (1024*1024);
					strText += sourceMB.ToString(m_NumberFormatInfo);
					strText += " MB";
				}
				else if (sourceSize > 1024)
				{
					UInt64 sourceKB = sourceSize / 1024;
					strText += sourceKB.ToString(m_NumberFormatInfo);
					strText += " KB";
				}	
			}
			else
			{
				BurnerEngine.m_ExportBurnerTab.SetBurnSourceFlag(false);
				strText += " 0 MB";
			}

			// Sources of 1 KiB or less produce no text, so the previous readout stays.
			if(strText.Length > 0)
			{
				TxtTotalImageSize.Text = strText;
			}		
		}

		/// <summary>
		/// Shows the disc capacity, then the used and free space, based on the engine's current
		/// output estimate plus its source total. It runs after any change that affects these:
		/// device, format, sources or duration.
		/// </summary>
		private void UpdateSpaceInfoSpaceAvailable()
		{			
			// get capacity of the media			
			ulong	mediaCapacity = BurnerEngine.m_ExportBurnerTab.GetMediaCapacity();
			TxtSpaceInfoDiscCap.Text = GetSpaceAmtStr(mediaCapacity);            
			// calculate space used already: estimated output file size + all source file size    
            ulong   nSpaceUsed = BurnerEngine.m_ExportBurnerTab.GetEstimateFileSize() + BurnerEngine.m_ExportBurnerTab.GetTotalSourceSize();
			
			UpdateSpaceAvailableUI(mediaCapacity, nSpaceUsed);
		}

		/// <summary>
		/// Free space is clamped at zero, since the ulong subtraction would otherwise wrap.
		/// Example: a 4.7 GB capacity with 5.0 GB used shows 0 MB free.
		/// </summary>
		private void UpdateSpaceAvailableUI(ulong nMediaCapacity, ulong nSpaceUsed)
		{
			TxtSpaceInfoSpaceUsed.Text = GetSpaceAmtStr(nSpaceUsed);			
			ulong nFreeSpace = 0;
			if (nMediaCapacity >= nSpaceUsed)
			{
				nFreeSpace = nMediaCapacity - nSpaceUsed;
			}
			TxtSpaceInfoSpaceAvailable.Text = GetSpaceAmtStr(nFreeSpace);			
		}

		/// <summary>
		/// Same duration readout as UpdateImageVideoInfo, without the source refresh.
		/// </summary>
		private void UpdateSpaceInfoDuration()
		{
			UInt32 nVideoSec = (UInt32)(BurnerEngine.m_ExportBurnerTab.GetTotalTalmedorDuration());
			TxtSpaceInfoDuration.Text = SecondsToTimeStr(nVideoSec);
		}

		/// <summary>
		/// Makes the combo's theme current in the engine and shows its preview image. It then
		/// reloads the theme's fonts, colors and frame into the fields, overwriting earlier values,
		/// and clears the background path so the theme preview shows. Finally it redraws the frames
		/// and the title.
		/// </summary>
		private void UpdateThemePreview()
		{
			// update the preview of the selected theme
			m_nSelectedThemeIndex = GetThemeIndex((string)ComboDiscTheme.Items[ComboDiscTheme.SelectedIndex]); 
			BurnerEngine.m_ExportBurnerTab.SetSelectedThemeAt(m_nSelectedThemeIndex);

			VisualSource vs = new VisualSource();
			string sThemeDisplayPath="";
			BurnerEngine.m_ExportBurnerTab.GetThemeDisplayFileAt(m_nSelectedThemeIndex, ref sThemeDisplayPath);
			vs.ThumbPath = sThemeDisplayPath;
			ImgThemePreview.DataContext = vs;

			//and also the theme title background
			BurnerEngine.m_ExportBurnerTab.GetThemeFontTitle(ref strDiscTitleFont, ref uintTitleColor, ref intTitleFontSize, ref bTitleFontStyle,
				ref intTitleFontWeight, ref intTitleFontAlign);
			BurnerEngine.m_ExportBurnerTab.GetThemeFontLabel(ref strLabelTextFont, ref uintLabelTextColor, ref intLabelFontSize, ref bLabelFontStyle, 
				ref intLabelFontWeight, ref intLabelFontAlign);
			BurnerEngine.m_ExportBurnerTab.GetThemeFrameFile(ref strSelectedFramePath);
			BurnerEngine.m_ExportBurnerTab.GetDefaultThemeFrameIndex(ref intSelectedThemeFrame);
			strThemeBackgroundPath = "";
			
			UpdateThemeBackground();
			UpdateThemeFramePreview(m_nNumTalmedor, m_talmedorList);
			UpdateDiscTitle(HintedTxtBoxLabel.Text);
		}

		/// <summary>
		/// Shows NTSC or PAL from the engine, and "UNKNOWN" for anything else, which
		/// CreateBurnerProject maps back to the unknown system.
		/// </summary>
		private void UpdateTVSystem()
		{			
			if (BurnerEngine.m_ExportBurnerTab.GetTVSystem() == ExportBurnerTabLib._MVBURNER_TV_SYSTEM.MVBURNER_SYSTEM_NTSC)
			{
				TxtTVSys.Text = NTSCSYSTEM;				
			}

			else if(BurnerEngine.m_ExportBurnerTab.GetTVSystem() == ExportBurnerTabLib._MVBURNER_TV_SYSTEM.MVBURNER_SYSTEM_PAL)
			{
				TxtTVSys.Text = PALSYSTEM;				
			}
			else
			{
				TxtTVSys.Text = UNKNOWNSYSTEM;
			}
		}

		/// <summary>
		/// Selects the combo entry for DVD or VCD. For any other format, such as DivX, the combo is
		/// left with no selection.
		/// </summary>
		private void UpdateDiscFormat()
		{
			ExportBurnerTabLib._MVBURNER_BURNER_FORMAT burnFormat = BurnerEngine.m_ExportBurnerTab.GetBurnerFormat();
			if (burnFormat == ExportBurnerTabLib._MVBURNER_BURNER_FORMAT.MVBURNER_BURNER_FORMAT_DVD)
			{
				ComboDiscType.SelectedItem = "DVD";
				ComboDiscType.ToolTip = Properties.Resources.ShareBurnerTabComboDiscTypeToolTipDVD;
			}
			else if(burnFormat == ExportBurnerTabLib._MVBURNER_BURNER_FORMAT.MVBURNER_BURNER_FORMAT_VCD)
			{
				ComboDiscType.SelectedItem = "VCD";
				ComboDiscType.ToolTip = Properties.Resources.ShareBurnerTabComboDiscTypeToolTipVCD;
			}
			else
			{
				ComboDiscType.SelectedIndex = -1;
			}

		}

		/// <summary>
		/// Redraws the four preview frames. All four are first reset to empty placeholders. Then
		/// the first min(count, 4) get a label from the output's file name, a thumbnail taken by
		/// position from the engine's thumbnail folder, and the current frame image and label font.
		/// The method returns early and leaves the placeholders when there are no outputs, the
		/// thumbnail folder is missing or no frame path is set.
		/// </summary>
		private void UpdateThemeFramePreview(int nTalmedorCount, ArrayList strmuveeNames)
		{
			//reset content and default
			DVDFrame1.LabelText = ""; DVDFrame1.ThumbPath = "C:\\nopath.nopath"; DVDFrame1.FramePreviewPath = "C:\\nopath.nopath";
			DVDFrame2.LabelText = ""; DVDFrame2.ThumbPath = "C:\\nopath.nopath"; DVDFrame2.FramePreviewPath = "C:\\nopath.nopath";
			DVDFrame3.LabelText = ""; DVDFrame3.ThumbPath = "C:\\nopath.nopath"; DVDFrame3.FramePreviewPath = "C:\\nopath.nopath";
			DVDFrame4.LabelText = ""; DVDFrame4.ThumbPath = "C:\\nopath.nopath"; DVDFrame4.FramePreviewPath = "C:\\nopath.nopath";
			// Example: a height of 17.2 gives a width of 17.2 × 80 / 66 ≈ 20.85.
			DVDFrame1.FrameHeight = defaultThemeFrameHeight; DVDFrame1.FrameWidth = defaultThemeFrameHeight * 80/66;
			DVDFrame2.FrameHeight = defaultThemeFrameHeight; DVDFrame2.FrameWidth = defaultThemeFrameHeight * 80/66;
			DVDFrame3.FrameHeight = defaultThemeFrameHeight; DVDFrame3.FrameWidth = defaultThemeFrameHeight * 80/66;
			DVDFrame4.FrameHeight = defaultThemeFrameHeight; DVDFrame4.FrameWidth = defaultThemeFrameHeight * 80/66;
			// The next-page button shows only for more than four outputs.
			if (nTalmedorCount > 4) ButtonNextDummy.Visibility = Visibility.Visible;
			else ButtonNextDummy.Visibility = Visibility.Hidden;
			
			if (nTalmedorCount <= 0) return;

			string sThumbFolder="";
			int nThemeLayout = BurnerEngine.m_ExportBurnerTab.GetThemeLayout();
			
			// Layout codes other than left or right anchor center the frame grid.
			switch(nThemeLayout) //left, center, right
			{
				case (int)ExportBurnerTabLib._MVBURNER_THEME_LAYOUT.MVBURNER_THEME_LAYOUT_LEFT_ANCHOR:
					GridDVDFrames.HorizontalAlignment = HorizontalAlignment.Left;
					break;
				case (int)ExportBurnerTabLib._MVBURNER_THEME_LAYOUT.MVBURNER_THEME_LAYOUT_RIGHT_ANCHOR:
					GridDVDFrames.HorizontalAlignment = HorizontalAlignment.Right;
					break;
				case (int)ExportBurnerTabLib._MVBURNER_THEME_LAYOUT.MVBURNER_THEME_LAYOUT_CENTER:
				default:
					GridDVDFrames.HorizontalAlignment = HorizontalAlignment.Center;
					break;
			}

			BurnerEngine.m_ExportBurnerTab.GetThemeFrameThumbFolder(ref sThumbFolder);
			DirectoryInfo dirInfo = new DirectoryInfo (sThumbFolder);
			if(!dirInfo.Exists) 
			{
				return;
			}
			FileInfo[] fileInfo = dirInfo.GetFiles();
			if(strSelectedFramePath == null || strSelectedFramePath.Length == 0) return ;
			
			FontFamily chosenFontFamily = new FontFamily(strLabelTextFont);
			// Engine font sizes are scaled by 0.3 for the small preview, so 24 becomes 7.2. Zero
			// or the -1 default falls back to 3.
			double chosenSize = intLabelFontSize * 0.3;
			if (chosenSize <= 0)  chosenSize = 3;
			FontStyle chosenStyle;
			if(bLabelFontStyle == true) chosenStyle = FontStyles.Italic;
			else chosenStyle = FontStyles.Normal;
			FontWeight chosenWeight;
			// Only weight 700 maps to bold; any other value, such as 600, renders normal.
			if(intLabelFontWeight == 700) chosenWeight = FontWeights.Bold;
			else chosenWeight = FontWeights.Normal;
			// Example: 0x0000FF, with red in the low byte, gives an opaque red brush.
			Brush chosenTextBrush = ConvertColorValueToBrush(uintLabelTextColor);
			string tmpLabelName;
			// Outputs past the fourth get no frame, because the switch has no case for them.
			for(int i=1; i<=nTalmedorCount; i++)
			{
				tmpLabelName = "";
				// An output past the last thumbnail file keeps the empty thumbnail.
				string tmpThumbPath = (i <= fileInfo.Length) ? fileInfo[i-1].FullName : "C:\\nopath.nopath";
				switch(i-1)
				{
					case 0: tmpLabelName = GetTalmedorName((string)strmuveeNames[i-1]);
							DVDFrame1.LabelText = tmpLabelName;
							DVDFrame1.ThumbPath = tmpThumbPath;
							DVDFrame1.FramePreviewPath = strSelectedFramePath;
							DVDFrame1.FrameHeight = defaultThemeFrameHeight;
							DVDFrame1.FrameWidth = (defaultThemeFrameHeight) * 80/66;
							DVDFrame1.FrameBorder = new Thickness(defaultThemeFrameMargin);
							DVDFrame1.Margin = new Thickness(defaultThemeFrameMargin);
							DVDFrame1.LabelTextFont = chosenFontFamily;
							DVDFrame1.LabelTextSize = chosenSize;
							DVDFrame1.LabelTextStyle = chosenStyle;
							DVDFrame1.LabelTextFontWeight = chosenWeight;
							DVDFrame1.LabelTextColor = chosenTextBrush;
							break;
					case 1: tmpLabelName = GetTalmedorName((string)strmuveeNames[i-1]);
							DVDFrame2.LabelText = tmpLabelName;
							DVDFrame2.ThumbPath = tmpThumbPath;
							DVDFrame2.FramePreviewPath = strSelectedFramePath;
							DVDFrame2.FrameHeight = defaultThemeFrameHeight;
							DVDFrame2.FrameWidth = (defaultThemeFrameHeight) * 80/66;
							DVDFrame2.FrameBorder = new Thickness(defaultThemeFrameMargin);
							DVDFrame2.Margin = new Thickness(defaultThemeFrameMargin);
							DVDFrame2.LabelTextFont = chosenFontFamily;
							DVDFrame2.LabelTextSize = chosenSize;
							DVDFrame2.LabelTextStyle = chosenStyle;
							DVDFrame2.LabelTextFontWeight = chosenWeight;
							DVDFrame2.LabelTextColor = chosenTextBrush;
							break;
					case 2: tmpLabelName = GetTalmedorName((string)strmuveeNames[i-1]);
							DVDFrame3.LabelText = tmpLabelName;
							DVDFrame3.ThumbPath = tmpThumbPath;
							DVDFrame3.FramePreviewPath = strSelectedFramePath;
							DVDFrame3.FrameHeight = defaultThemeFrameHeight;
							DVDFrame3.FrameWidth = (defaultThemeFrameHeight) * 80/66;
							DVDFrame3.FrameBorder = new Thickness(defaultThemeFrameMargin);
							DVDFrame3.Margin = new Thickness(defaultThemeFrameMargin);
							DVDFrame3.LabelTextFont = chosenFontFamily;
							DVDFrame3.LabelTextSize = chosenSize;
							DVDFrame3.LabelTextStyle = chosenStyle;
							DVDFrame3.LabelTextFontWeight = chosenWeight;
							DVDFrame3.LabelTextColor = chosenTextBrush;
							break;
					case 3: tmpLabelName = GetTalmedorName((string)strmuveeNames[i-1]);
							DVDFrame4.LabelText = tmpLabelName;
							DVDFrame4.ThumbPath = tmpThumbPath;
							DVDFrame4.FramePreviewPath = strSelectedFramePath;
							DVDFrame4.FrameHeight = defaultThemeFrameHeight;
							DVDFrame4.FrameWidth = (defaultThemeFrameHeight) * 80/66;
							DVDFrame4.FrameBorder = new Thickness(defaultThemeFrameMargin);
							DVDFrame4.Margin = new Thickness(defaultThemeFrameMargin);
							DVDFrame4.LabelTextFont = chosenFontFamily;
							DVDFrame4.LabelTextSize = chosenSize;
							DVDFrame4.LabelTextStyle = chosenStyle;
							DVDFrame4.LabelTextFontWeight = chosenWeight;
							DVDFrame4.LabelTextColor = chosenTextBrush;
							break;				
				}
			}
			fileInfo = null;
			dirInfo = null;
		}

		/// <summary>
		/// Sets the title text and styles the preview title block from the title font fields. It
		/// uses the same 0.3 size scale, italic flag, bold-at-700 rule and color conversion as the
		/// frame labels.
		/// </summary>
		private void UpdateDiscTitle(string newTitle)
		{
			HintedTxtBoxLabel.Text = newTitle;
			FontFamily chosenFontFamily = new FontFamily(strDiscTitleFont);
			double chosenSize = intTitleFontSize * 0.3;
			if (chosenSize <= 0)  chosenSize = 3;
			FontStyle chosenStyle;
			if(bTitleFontStyle == true) chosenStyle = FontStyles.Italic;
			else chosenStyle = FontStyles.Normal;
			FontWeight chosenWeight;
			if(intTitleFontWeight == 700) chosenWeight = FontWeights.Bold;
			else chosenWeight = FontWeights.Normal;
			Brush chosenTextBrush = ConvertColorValueToBrush(uintTitleColor);
			TxtBlkDIscTitle.FontFamily = chosenFontFamily;
			TxtBlkDIscTitle.FontStyle = chosenStyle;
			TxtBlkDIscTitle.FontSize = chosenSize;
			TxtBlkDIscTitle.FontWeight = chosenWeight;
			TxtBlkDIscTitle.Foreground = chosenTextBrush;
		}

		/// <summary>
		/// When a custom background is set it is shown and the theme preview image is collapsed;
		/// otherwise the reverse.
		/// </summary>
		private void UpdateThemeBackground()
		{
			if(strThemeBackgroundPath==null || strThemeBackgroundPath.Trim()=="")
			{
				ImgThemeBackground.Visibility = Visibility.Collapsed;
				ImgThemePreview.Visibility = Visibility.Visible;
			}
			else
			{
				ImgThemeBackground.Visibility = Visibility.Visible;
				ImgThemePreview.Visibility = Visibility.Collapsed;
				VisualSource vs = new VisualSource();
				vs.ThumbPath = strThemeBackgroundPath;
				ImgThemeBackground.DataContext = vs;
			}
		}

		/// <summary>
		/// Wired to the Loaded event of a text block. The first load disables the tab behind a wait
		/// cursor until InitEngineStep2 finishes.
		/// </summary>
		private void ShareBurnerTab_Loaded(object sender, RoutedEventArgs e)
		{
			// InitProject runs on every Loaded event, pairing with QuitProject in OnTabUnloaded.
			// The rest of step 1, and the timer setup below, run only before step 2 has finished.
			InitEngineStep1();
			if (m_bLoadedBurnerStep2 == true) return;
			SetupInitTimer();
			SetupProgressTimer();
			PopupWaitDialog();			
			// UpdateInitTimer fires every 10 ms and uses two ticks before running InitEngineStep2.
			m_initTimer.Start();
		}

		/// <summary>
		/// Builds the theme list and the theme combo, selects the default theme, loads its fonts,
		/// frame and background into the fields, then draws the preview from them. Names are shown
		/// sorted while themeList keeps engine order, which is why GetThemeIndex is needed to map a
		/// shown name back to an engine index.
		/// </summary>
		private void InitEngineStep1()
		{
			BurnerEngine.m_ExportBurnerTab.InitProject();
			// only init the step1 once since loaded is called again after each save
			if(m_bLoadedBurnerStep2 == true) return;
			
			BurnerEngine.m_ExportBurnerTab.SetLangID(System.Threading.Thread.CurrentThread.CurrentUICulture.ThreeLetterWindowsLanguageName);
			BurnerEngine.m_ExportBurnerTab.LoadThemes();
			
			//Add theme name to combobox
			UInt32 themeCount = BurnerEngine.m_ExportBurnerTab.GetThemesCount();
			int i =0;
			for (i = 0; i < (int)themeCount; i++)
			{
				string thName = BurnerEngine.m_ExportBurnerTab.GetThemeAt(i);
				themeList.Add(new ThemeNames(thName,i));
			}

			ArrayList tnList = new ArrayList();
			for (i = 0; i < (int)themeCount; i++)
			{
				ThemeNames thnam = (ThemeNames)themeList[i];
				tnList.Add(thnam.ThemeName);
			}
			// Example: engine order b, talmedor, a gives combo order a, b, talmedor. Combo index 2
			// is selected, and GetThemeIndex returns engine index 1.
			tnList.Sort();

			int talmedorIndex=0;
			for (i = 0; i < (int)themeCount; i++)
			{
				string nam = (string)tnList[i];
				ComboDiscTheme.Items.Add(nam);
				// The theme named "talmedor" is preselected. If it is absent, the first sorted name
				// is selected, while the engine index looked up below is -1.
				if (nam == "talmedor") talmedorIndex = i;
			}


			//ensure that there's a theme as Default
			ComboDiscTheme.SelectedIndex = talmedorIndex;
			// The engine index comes from the name lookup, independently of the combo position
			// chosen above.
			m_nSelectedThemeIndex = GetThemeIndex("talmedor");
			BurnerEngine.m_ExportBurnerTab.SetSelectedThemeAt(m_nSelectedThemeIndex);
			
			
			//Update Theme title background / theme frame / theme label font
			BurnerEngine.m_ExportBurnerTab.GetThemeFontTitle(ref strDiscTitleFont, ref uintTitleColor, ref intTitleFontSize, ref bTitleFontStyle,
				ref intTitleFontWeight, ref intTitleFontAlign);
			BurnerEngine.m_ExportBurnerTab.GetThemeFontLabel(ref strLabelTextFont, ref uintLabelTextColor, ref intLabelFontSize, ref bLabelFontStyle,
				ref intLabelFontWeight, ref intLabelFontAlign);
			BurnerEngine.m_ExportBurnerTab.GetThemeFrameFile(ref strSelectedFramePath);
			BurnerEngine.m_ExportBurnerTab.GetDefaultThemeFrameIndex(ref intSelectedThemeFrame);
			BurnerEngine.m_ExportBurnerTab.GetThemeBackgroundFile(ref strThemeBackgroundPath);
			// Draws the preview from whatever count and list SetTotalTalmedorInfo provided before
			// loading. Later updates are redrawn by SetTotalTalmedorInfo once step 2 is done.
			UpdateThemeFramePreview(m_nNumTalmedor, m_talmedorList);
			UpdateThemeBackground();
		}

		/// <summary>
		/// Runs once, from the second init timer tick. It fills the disc-type combo according to
		/// SetBlockFeatureList and the engine's DivX flag, loads the recording devices into their
		/// combo, and selects the stored device in both the UI and the engine. It then refreshes
		/// the readouts from the engine and ends the wait state.
		/// </summary>
		private void InitEngineStep2()
		{
            if (m_bBlockDVD == false)
            {
                ComboDiscType.Items.Add("DVD");
            }
            if (m_bBlockVCD == false)
            {
                ComboDiscType.Items.Add("VCD");
            }

			// DivX entries are added as their localized resource texts, and
			// ComboDiscType_SelectionChanged compares against the same resources.
			if(BurnerEngine.m_ExportBurnerTab.GetDivxFlag()== true)
			{
				ComboDiscType.Items.Add(Properties.Resources.BurnFormatDivxHomeTheater);
				ComboDiscType.Items.Add(Properties.Resources.BurnFormatDivxHd720p);
				ComboDiscType.Items.Add(Properties.Resources.BurnFormatDivxHd1080p);
			}

			BurnerEngine.m_ExportBurnerTab.LoadDevices();
			// add the found devices to the combobox
			int nNumDevices = BurnerEngine.m_ExportBurnerTab.GetRecordingDevicesCount();			
			for(int i=0; i < nNumDevices; i++)
			{
				ComboBurnerDevice.Items.Add(BurnerEngine.m_ExportBurnerTab.GetDeviceNameAt(i));				
			}
			
			// Restores m_nSelectedDeviceIndex, which is 0 unless a device selection change has
			// already set it.
			ComboBurnerDevice.SelectedIndex = m_nSelectedDeviceIndex;
			BurnerEngine.m_ExportBurnerTab.SetSelectedRecordingDeviceAt(m_nSelectedDeviceIndex);

			UpdateImageVideoInfo();
			UpdateSpaceInfoDuration();
			UpdateTVSystem();
			UpdateDiscFormat();	

			//restore the UI from the wait state
			CloseWaitDialog();
		}

		/// <summary>
		/// Refreshes sizes when the include-source box changes. UpdateImageVideoInfo also sets the
		/// engine's burn-source flag.
		/// </summary>
		private void OnBurnSourceChecked(object sender, RoutedEventArgs e)
		{
			UpdateImageVideoInfo();
			UpdateSpaceInfoSpaceAvailable();
		}

		/// <summary>
		/// Opens the TV-system window, preset with the current choice and a summary of the sources'
		/// TV systems, then applies the result. Only NTSC is sent to the engine as NTSC; any other
		/// result, an unchanged "UNKNOWN" included, is sent as PAL while the text box keeps the
		/// returned text.
		/// </summary>
		private void TVSystem_Click(object sender, RoutedEventArgs e)
		{
			TVSystemWindow tvSysWindow = new TVSystemWindow();
			Dialog ownerWindow = VisualTreeWalker.FindVisualParent<Dialog>(this);
			if (ownerWindow != null)
			{
				tvSysWindow.Owner = ownerWindow;
				tvSysWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			}
			else
			{
				tvSysWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
			}
			
			/* Set TV System Description,base on the TV System of Source Media:
				0: NTSC System
				1: PAL System
				2: The TV System of Source Media is Mixed 
				-1:The TV System of Source Media is unknown
			*/
			int nSourceTVSystem = DescribeSourceVideoTVSystem();
			
			switch(nSourceTVSystem)
			{
				case -1: tvSysWindow.TxtBlkSourceTVSys.Text = Properties.Resources.ShareBurnerTabwndTVSysTxtBlkSourceTVSysTextUnknownSystem; break;
				case 0:	tvSysWindow.TxtBlkSourceTVSys.Text = Properties.Resources.ShareBurnerTabwndTVSysTxtBlkSourceTVSysTextNTSCSystem; break;
				case 1:	tvSysWindow.TxtBlkSourceTVSys.Text = Properties.Resources.ShareBurnerTabwndTVSysTxtBlkSourceTVSysTextPALSystem; break;
				case 2:	tvSysWindow.TxtBlkSourceTVSys.Text = Properties.Resources.ShareBurnerTabwndTVSysTxtBlkSourceTVSysTextMixedSystem; break;
				default: tvSysWindow.TxtBlkSourceTVSys.Text = Properties.Resources.ShareBurnerTabwndTVSysTxtBlkSourceTVSysTextUnknownSystem; break;
			}


			if(TxtTVSys.Text == NTSCSYSTEM)
			{
				tvSysWindow.ButtonNTSC.IsChecked = true;
				tvSysWindow._strChosenTVSys = NTSCSYSTEM;
			}
			else if(TxtTVSys.Text == PALSYSTEM)
			{
				tvSysWindow.ButtonPAL.IsChecked = true;
				tvSysWindow._strChosenTVSys = PALSYSTEM;
			}
			else
			{
				tvSysWindow._strChosenTVSys = TxtTVSys.Text;
			}

			tvSysWindow.ShowDialog();
			TxtTVSys.Text = tvSysWindow._strChosenTVSys;

			if(TxtTVSys.Text == NTSCSYSTEM)
			{
				BurnerEngine.m_ExportBurnerTab.SetTVSystem(ExportBurnerTabLib._MVBURNER_TV_SYSTEM.MVBURNER_SYSTEM_NTSC);
			}
			else
			{
				BurnerEngine.m_ExportBurnerTab.SetTVSystem(ExportBurnerTabLib._MVBURNER_TV_SYSTEM.MVBURNER_SYSTEM_PAL);
			}
		}

		/// <summary>
		/// Adjusts the form for the chosen disc type and sets the engine format. DVD enables the
		/// label, TV system and theme. VCD disables the label and theme but keeps the TV system.
		/// The DivX entries hide the label, TV system, theme and preview, and also set the DivX
		/// sub-format. For DVD and VCD, an unchanged engine format returns early and skips the
		/// tooltip and size refresh; the DivX branches always refresh.
		/// </summary>
		private void ComboDiscType_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			ComboBox dstType = (ComboBox)sender;			
			string strType = (string)dstType.SelectedItem;

			if(strType == "DVD")
			{				
				LabLabel.IsEnabled = true;					
				HintedTxtBoxLabel.IsEnabled = true;
				LabelTVSys.IsEnabled = true;
				hyplnkTVSystem.IsEnabled = true;
				StkPanelTheme.IsEnabled = true;
				GridPreviewScreen.Visibility = Visibility.Visible;

				LabLabel.Visibility = Visibility.Visible;
				HintedTxtBoxLabel.Visibility = Visibility.Visible;
				hypTVSys.Visibility = Visibility.Visible;
				LabelTVSys.Visibility = Visibility.Visible;
				StkPanelTheme.Visibility = Visibility.Visible;

				ExportBurnerTabLib._MVBURNER_BURNER_FORMAT burnFormat = BurnerEngine.m_ExportBurnerTab.GetBurnerFormat();
				if(burnFormat == ExportBurnerTabLib._MVBURNER_BURNER_FORMAT.MVBURNER_BURNER_FORMAT_DVD)
				{
					return;
				}
				BurnerEngine.m_ExportBurnerTab.SetBurnerFormat(ExportBurnerTabLib._MVBURNER_BURNER_FORMAT.MVBURNER_BURNER_FORMAT_DVD);
			
				ComboDiscType.ToolTip = TOOLTIPDVD;
				UpdateSpaceInfoSpaceAvailable();
			}
			else if(strType == "VCD")
			{
				LabLabel.IsEnabled = false;					
				HintedTxtBoxLabel.IsEnabled = false;
				LabelTVSys.IsEnabled = true;
				hyplnkTVSystem.IsEnabled = true;
				StkPanelTheme.IsEnabled = false;
				GridPreviewScreen.Visibility = Visibility.Hidden;

				LabLabel.Visibility = Visibility.Visible;
				HintedTxtBoxLabel.Visibility = Visibility.Visible;
				hypTVSys.Visibility = Visibility.Visible;
				LabelTVSys.Visibility = Visibility.Visible;
				StkPanelTheme.Visibility = Visibility.Visible;

				ExportBurnerTabLib._MVBURNER_BURNER_FORMAT burnFormat = BurnerEngine.m_ExportBurnerTab.GetBurnerFormat();
				if(burnFormat == ExportBurnerTabLib._MVBURNER_BURNER_FORMAT.MVBURNER_BURNER_FORMAT_VCD)
				{
					return;
				}
				BurnerEngine.m_ExportBurnerTab.SetBurnerFormat(ExportBurnerTabLib._MVBURNER_BURNER_FORMAT.MVBURNER_BURNER_FORMAT_VCD);
				
				ComboDiscType.ToolTip = TOOLTIPVCD;
				UpdateSpaceInfoSpaceAvailable();
			}
			else if(strType == Properties.Resources.BurnFormatDivxHomeTheater)
			{	
				LabLabel.Visibility = Visibility.Hidden;
				HintedTxtBoxLabel.Visibility = Visibility.Hidden;
				hypTVSys.Visibility = Visibility.Hidden;
				LabelTVSys.Visibility = Visibility.Hidden;
				StkPanelTheme.Visibility = Visibility.Hidden;
				GridPreviewScreen.Visibility = Visibility.Hidden;

				BurnerEngine.m_ExportBurnerTab.SetDivxFormat(ExportBurnerTabLib._MVBURNER_DIVX_FORMAT.MVBURNER_DIVX_FORMAT_HOME_THEATER);
				BurnerEngine.m_ExportBurnerTab.SetBurnerFormat(ExportBurnerTabLib._MVBURNER_BURNER_FORMAT.MVBURNER_BURNER_FORMAT_DIVX);
				ComboDiscType.ToolTip = "";
				UpdateSpaceInfoSpaceAvailable();
			}
			else if(strType == Properties.Resources.BurnFormatDivxHd720p)
			{
				LabLabel.Visibility = Visibility.Hidden;
				HintedTxtBoxLabel.Visibility = Visibility.Hidden;
				hypTVSys.Visibility = Visibility.Hidden;
				LabelTVSys.Visibility = Visibility.Hidden;
				StkPanelTheme.Visibility = Visibility.Hidden;
				GridPreviewScreen.Visibility = Visibility.Hidden;

				BurnerEngine.m_ExportBurnerTab.SetDivxFormat(ExportBurnerTabLib._MVBURNER_DIVX_FORMAT.MVBURNER_DIVX_FORMAT_HD);
				BurnerEngine.m_ExportBurnerTab.SetBurnerFormat(ExportBurnerTabLib._MVBURNER_BURNER_FORMAT.MVBURNER_BURNER_FORMAT_DIVX);
				ComboDiscType.ToolTip = "";     
				UpdateSpaceInfoSpaceAvailable();
			}
			else
			{
				// The remaining DivX entry, HD 1080p, maps to the HD format.
				LabLabel.Visibility = Visibility.Hidden;
				HintedTxtBoxLabel.Visibility = Visibility.Hidden;
				hypTVSys.Visibility = Visibility.Hidden;
				LabelTVSys.Visibility = Visibility.Hidden;
				StkPanelTheme.Visibility = Visibility.Hidden;
				GridPreviewScreen.Visibility = Visibility.Hidden;

				BurnerEngine.m_ExportBurnerTab.SetDivxFormat(ExportBurnerTabLib._MVBURNER_DIVX_FORMAT.MVBURNER_DIVX_FORMAT_HD);	
				BurnerEngine.m_ExportBurnerTab.SetBurnerFormat(ExportBurnerTabLib._MVBURNER_BURNER_FORMAT.MVBURNER_BURNER_FORMAT_DIVX);
				ComboDiscType.ToolTip = "";
				UpdateSpaceInfoSpaceAvailable();
			}

		}	

		/// <summary>
		/// Keeps the device index in both the field and the engine, then refreshes the capacity,
		/// which depends on the disc in that drive.
		/// </summary>
		private void ComboBurnerDevice_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			m_nSelectedDeviceIndex = ComboBurnerDevice.SelectedIndex; 
			BurnerEngine.m_ExportBurnerTab.SetSelectedRecordingDeviceAt(m_nSelectedDeviceIndex);
			UpdateSpaceInfoSpaceAvailable();
		}

		private void ComboDiscTheme_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			UpdateThemePreview();
		}

		/// <summary>
		/// UpdateSourceInfo sets the engine's burn-source flag from the checkbox state before the
		/// space readout is recomputed.
		/// </summary>
		private void OnCheckBox_Unchecked(object sender, RoutedEventArgs e)
		{
			UpdateSourceInfo();
			UpdateSpaceInfoSpaceAvailable();
		}

		/// <summary>
		/// Ends the engine project; the next Loaded starts a new one through InitProject.
		/// </summary>
		private void OnTabUnloaded(object sender, RoutedEventArgs e)
		{			
			BurnerEngine.m_ExportBurnerTab.QuitProject();		
		}

		/// <summary>
		/// Passes the current theme settings, title, frame and outputs to the advanced authoring
		/// window and shows it modally. Afterwards the title, background and frames are redrawn
		/// from this control's fields, and the engine is flagged when the window reports a
		/// customized theme.
		/// </summary>
		private void ButtonCustomize_Click(object sender, RoutedEventArgs e)
		{
			DVDAdvancedAuthoringWin authWin = new DVDAdvancedAuthoringWin();
			authWin.RetrieveParent(this);
			authWin.RetrieveThemeBackground(strThemeBackgroundPath);
			authWin.RetrieveTitleFont(strDiscTitleFont, uintTitleColor, intTitleFontSize, bTitleFontStyle, intTitleFontWeight,intTitleFontAlign);
			authWin.RetrieveDiscTitle(HintedTxtBoxLabel.Text);
			authWin.RetrieveLabelFont(strLabelTextFont, uintLabelTextColor, intLabelFontSize, bLabelFontStyle, intLabelFontWeight, intLabelFontAlign);
			authWin.RetrieveSelectedThemeFrame(intSelectedThemeFrame);
			int selectedTheme = GetThemeIndex((string)ComboDiscTheme.Items[ComboDiscTheme.SelectedIndex]);
			authWin.RetrieveDefaultTheme(selectedTheme);
			authWin.UpdateNumberOfTalmedor(m_nNumTalmedor, m_talmedorList);
			
			Dialog ownerWindow = VisualTreeWalker.FindVisualParent<Dialog>(this);
			if (ownerWindow != null)
			{
				authWin.Owner = ownerWindow;
				authWin.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			}
			else
			{
				authWin.WindowStartupLocation = WindowStartupLocation.CenterScreen;
			}
						
			authWin.ShowDialog();
			if (authWin.ThemeCustomized == true)
			{
				//Tell the engine that the user customized the theme in the advanced window
				BurnerEngine.m_ExportBurnerTab.SetCustomizeTheme(true);
			}
			UpdateDiscTitle(HintedTxtBoxLabel.Text);
			UpdateThemeBackground();

			UpdateThemeFramePreview(m_nNumTalmedor, m_talmedorList);
		}
		/// <summary>
		/// Centres label 2 in column 1 of the frame grid, 17.4 below the top of the row. When the
		/// column is narrower than the label, equal negative side margins let it overflow evenly on
		/// both sides: a column of 100 and a label of 120 give -10 each. The bottom margin likewise
		/// goes negative when the row cannot hold the label plus 17.4. The label is then clipped to
		/// the preview screen.
		/// </summary>
		private void DVDLable2_SizeChanged(object sender, RoutedEventArgs e)
		{
			double marginLeft, marginRight;
			if (GridDVDFrames.ColumnDefinitions[1].ActualWidth > DVDLabel2.ActualWidth)
			{
				marginLeft = marginRight = 0;
			}
			else
			{
				marginLeft = marginRight = (GridDVDFrames.ColumnDefinitions[1].ActualWidth - DVDLabel2.ActualWidth)/2;
			}

			double marginBottom;
			if (GridDVDFrames.RowDefinitions[0].ActualHeight > DVDLabel2.ActualHeight +17.4)
			{
				marginBottom = 0;
			}
			else
			{
				marginBottom = GridDVDFrames.RowDefinitions[0].ActualHeight - DVDLabel2.ActualHeight - 17.4;
			}

			DVDLabel2.Margin = new Thickness(marginLeft, 17.4, marginRight, marginBottom);
			ClipDVDLabel2();
		}
		/// <summary>
		/// Same placement as DVDLable2_SizeChanged, using column 0 for label 1.
		/// </summary>
		private void DVDLable1_SizeChanged(object sender, RoutedEventArgs e)
		{
			double marginLeft, marginRight;
			if (GridDVDFrames.ColumnDefinitions[0].ActualWidth > DVDLabel1.ActualWidth)
			{
				marginLeft = marginRight = 0;
			}
			else
			{
				marginLeft = marginRight = (GridDVDFrames.ColumnDefinitions[0].ActualWidth - DVDLabel1.ActualWidth)/2;
			}
			
			double marginBottom;
			if (GridDVDFrames.RowDefinitions[0].ActualHeight > DVDLabel1.ActualHeight +17.4)
			{
				marginBottom = 0;
			}
			else
			{
				marginBottom = GridDVDFrames.RowDefinitions[0].ActualHeight - DVDLabel1.ActualHeight - 17.4;
			}

			DVDLabel1.Margin = new Thickness(marginLeft, 17.4, marginRight, marginBottom);
			ClipDVDLabel1();
		}
		/// <summary>
		/// Column 0, with a top offset of 49 instead of 17.4.
		/// </summary>
		private void DVDLable3_SizeChanged(object sender, RoutedEventArgs e)
		{
			double marginLeft, marginRight;
			if (GridDVDFrames.ColumnDefinitions[0].ActualWidth > DVDLabel3.ActualWidth)
			{
				marginLeft = marginRight = 0;
			}
			else
			{
				marginLeft = marginRight = (GridDVDFrames.ColumnDefinitions[0].ActualWidth - DVDLabel3.ActualWidth)/2;
			}
			
			double marginBottom;
			if (GridDVDFrames.RowDefinitions[0].ActualHeight > DVDLabel3.ActualHeight +49)
			{
				marginBottom = 0;
			}
			else
			{
				marginBottom = GridDVDFrames.RowDefinitions[0].ActualHeight - DVDLabel3.ActualHeight - 49;
			}

			DVDLabel3.Margin = new Thickness(marginLeft, 49, marginRight, marginBottom);
			ClipDVDLabel3();
		}
		
		/// <summary>
		/// Column 1, with the top offset of 49.
		/// </summary>
		private void DVDLable4_SizeChanged(object sender, RoutedEventArgs e)
		{
			double marginLeft, marginRight;
			if (GridDVDFrames.ColumnDefinitions[1].ActualWidth > DVDLabel4.ActualWidth)
			{
				marginLeft = marginRight = 0;
			}
			else
			{
				marginLeft = marginRight = (GridDVDFrames.ColumnDefinitions[1].ActualWidth - DVDLabel4.ActualWidth)/2;
			}

			double marginBottom;
			if (GridDVDFrames.RowDefinitions[0].ActualHeight > DVDLabel4.ActualHeight +49)
			{
				marginBottom = 0;
			}
			else
			{
				marginBottom = GridDVDFrames.RowDefinitions[0].ActualHeight - DVDLabel4.ActualHeight -49;
			}

			DVDLabel4.Margin = new Thickness(marginLeft, 49, marginRight, marginBottom);
			ClipDVDLabel4();
		}

		/// <summary>
		/// Formats seconds as h:mm:ss with unpadded hours. Example: 3,725 s is 1 hour, 2 minutes
		/// and 5 seconds, shown as 1:02:05; 59 s shows 0:00:59.
		/// </summary>
		private string SecondsToTimeStr(UInt32 uVideoSeconds)
		{	

			UInt32 uTemp = 0;
			UInt32 uHour = 0;
			UInt32 uMinute = 0;
			UInt32 uSecond = 0;
			if (uVideoSeconds >= 3600)
			{
				uHour = uVideoSeconds / 3600;
			}
			uTemp = uHour*3600;
			uVideoSeconds = uVideoSeconds - uTemp;
			
			if(uVideoSeconds >= 60)
			{
				uMinute = uVideoSeconds/60;
			}
			uTemp = uMinute*60;			
			uVideoSeconds = uVideoSeconds - uTemp;
			uSecond = uVideoSeconds;

			string strSec =  uHour.ToString(m_NumberFormatInfo);
			if(uMinute > 9)
			{
				strSec += ":";
			}
			else
			{
				strSec += ":0";
			}
			strSec += uMinute.ToString(m_NumberFormatInfo);
			if(uSecond >9)
			{
				strSec += ":";
			}
			else
			{
				strSec += ":0";
			}
			strSec += uSecond.ToString(m_NumberFormatInfo);
			return strSec;
			
		}

		/// <summary>
		/// From 1 GiB up, shows one decimal in GB: 4,700,000,000 bytes gives 4.4 GB. From 1 MiB up,
		/// shows whole MB, truncated: 734,003,200 gives 700 MB. Anything smaller, zero included,
		/// shows 0 MB.
		/// </summary>
		private string GetSpaceAmtStr(ulong nMediaCapacity)
		{
			if(nMediaCapacity >= 1024*1024*1024)
			{
				double dMediaCapaGB = nMediaCapacity / (1024.0*1024.0*1024.0);
				string strText = String.Format("{0:0.0}",dMediaCapaGB);
				strText += " GB";
				return strText;
			}
			else if(nMediaCapacity >= 1024*1024)
			{
				int nMediaCapaMB = Convert.ToInt32(nMediaCapacity/(1024*1024));
				string strText = nMediaCapaMB.ToString(m_NumberFormatInfo);
				strText += " MB";	
				return strText ;
			}
			return "0 MB";
		}

		// Timers
		private void SetupInitTimer()
		{
			// Registers the init tick handler; the 10 ms interval applies once Loaded starts the
			// timer.
			m_initTimer.Tick += UpdateInitTimer;
			m_initTimer.Interval = new System.TimeSpan(0, 0, 0, 0, 10);
		}

		private void SetupProgressTimer()
		{
			// Removing before adding keeps a single handler even if this setup runs again.
			m_progressTimer.Tick -= UpdateProgressTimer;
			m_progressTimer.Tick += UpdateProgressTimer;
			m_progressTimer.Interval = new System.TimeSpan(0, 0, 0, 0, 500);
		}

		// Adding blocking progress bar
		private void SetupBlockingProgressBar(string sLable)
		{
			// delete the existing ones first
			if (m_bProgBar != null)
			{
				m_bProgBar = null;
			}
			// Each burn gets a new progress bar and dialog, and the handlers below are attached to
			// the new dialog only.
			m_bProgBar = new Toolbox.BlockingProgressBar();
			m_bProgBar.SetProgressLabel(sLable);
			
			// delete the existing ones first
			if (m_progressDialog != null)
			{
				m_progressDialog = null;
			}
			m_progressDialog = new Dialog();
			// Reset so that UpdateProgressTimer sends this new dialog's handle to the engine.
			m_bWinHandSet = false;
			m_progressDialog.Title = Properties.Resources.ShareBurnerTabBlockingProgressBarMessage;
			m_progressDialog.Style = (Style)Application.Current.Resources["DialogWindowStyle"];
			m_progressDialog.Content = m_bProgBar;
			// The owner is the enclosing Dialog, or null when the control is not inside one. The
			// dialog is centred on its owner.
			Window ownerWindow = Toolbox.VisualTreeWalker.FindVisualParent<Dialog>(this);
			m_progressDialog.Owner = ownerWindow;
			m_progressDialog.SystemSuspending +=m_progressDialog_SystemSuspending;
			
			m_progressDialog.SizeToContent = SizeToContent.WidthAndHeight;
			m_progressDialog.ResizeMode = ResizeMode.NoResize;
			m_progressDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			m_progressDialog.ShowInTaskbar = false;
			m_dProgressPercent = 0.0;

			// Set the Close event to call DialogClose for cleanup
			m_progressDialog.Closing +=m_progressDialog_Closing;
		}

		/// <summary>
		/// On a system suspend during a burn, unless the window reports a session disconnect,
		/// polling stops and the burn is marked ended. The dialog is then closed, so the Closing
		/// handler skips its prompt and removes the temporary folder unless a keep marker exists,
		/// and finally the engine burn is cancelled.
		/// </summary>
		void m_progressDialog_SystemSuspending(object sender, RoutedEventArgs e)
		{
			if (m_bBurningInProgress == true)
			{
				PowerAwareWindow win = (PowerAwareWindow)sender;
				if (win._bSessDisconnect == true)
				{
					return;
				}
				m_progressTimer.Stop();
				m_isBurnTerminated = true;
				m_bBurningInProgress = false;
				m_progressDialog.Close();


				BurnerEngine.m_ExportBurnerTab.CancelBurn();
			}
		}
		/// <summary>
		/// Runs for every close of the progress dialog. During the media-eject stage the close is
		/// refused. Closing a running burn (m_isBurnTerminated false) asks for confirmation: OK
		/// cancels the burn and deletes the temporary folder, and any other answer keeps the dialog
		/// open. Closing after the burn has ended stops polling and deletes the temporary folder
		/// unless a marker file keeps it.
		/// </summary>
		void m_progressDialog_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			ExportBurnerTabLib._MVBURNER_BURN_MESSAGE nr;
			nr = BurnerEngine.m_ExportBurnerTab.GetBurnProgressStatus();
			if (nr == ExportBurnerTabLib._MVBURNER_BURN_MESSAGE.MVBURN_MESSAGE_MEDIA_EJECT)
			{
				e.Cancel = true;
				return;		
			}
			m_bBurningInProgress = false;			
			if (m_isBurnTerminated == false)
			{
				YesNoMessageWindow cancelBurnMessage = new YesNoMessageWindow(Properties.Resources.ShareBurnerTabCancelBurnWarningMessage);
				Dialog ownerWindow = VisualTreeWalker.FindVisualParent<Dialog>(this);
				if (ownerWindow != null)
				{
					cancelBurnMessage.Owner = ownerWindow;
					cancelBurnMessage.WindowStartupLocation = WindowStartupLocation.CenterOwner;
				}
				else
				{
					cancelBurnMessage.WindowStartupLocation = WindowStartupLocation.CenterScreen;
				}

				cancelBurnMessage.ShowDialog();
				
				if (cancelBurnMessage.closedState == (int)YesNoMessageWindow.enClosedState.adsOK)
				{
					m_isBurnTerminated = true;
					m_progressTimer.Stop();

					BurnerEngine.m_ExportBurnerTab.CancelBurn();

					// delete the temp burning files
					BurnerEngine.m_ExportBurnerTab.DeleteSaveFolder();
				}
				else
				{
					m_isBurnTerminated = false;
					e.Cancel = true;
				}	
			}
			else
			{	
				m_progressTimer.Stop();

				// the temp files are kept only in the debug burn-from-disk or direct MPEG modes
				bool bNeedDelete = true;
				if(File.Exists(BURN_FROMHDD) || File.Exists(BURN_DIRECTMPEG))
				{
					bNeedDelete = false;
				}
				if (bNeedDelete)
				{
					BurnerEngine.m_ExportBurnerTab.DeleteSaveFolder();
				}
			}
		}
		
		/// <summary>
		/// Delayed second chance for StartExporting when the drive was not ready. The timer is
		/// stopped first so it fires only once; on success this starts the burn, the polling and
		/// the progress dialog.
		/// </summary>
		private void UpdateWaitDiscTimer(object sender, EventArgs e)
		{
			m_WaitDiscTimer.Stop();

			if (CheckDeviceAndMedia(false) == true)
			{
				bool bFromHDD = false;
				if (File.Exists(BURN_FROMHDD))
				{
					bFromHDD = true;
				}
				BurnerEngine.m_ExportBurnerTab.StartBurn(bFromHDD);
				m_progressTimer.Start();
				SetupBlockingProgressBar(Properties.Resources.ShareBurnerTabBlockingProgressBarMessage);
				m_progressDialog.ShowDialog();
			}
			else
			{
				return;
			}
		}

		/// <summary>
		/// The first tick only marks step 1 and restarts the timer, so InitEngineStep2 runs one
		/// interval later, in a separate dispatcher pass from Loaded. The second tick stops the
		/// timer and runs step 2, and the timer is not restarted after that.
		/// </summary>
		private void UpdateInitTimer(object sender, EventArgs e)
		{
			if(m_bLoadedBurnerStep1 == false)
			{
				m_initTimer.Stop();
				m_bLoadedBurnerStep1 = true;
				m_initTimer.Start();
			}
			else if(m_bLoadedBurnerStep2 == false)
			{
				m_initTimer.Stop();

				// stop the timer during loading thumbnails
				// since it is blocking, there's no need for progress
				// just close the dialog afterward
				InitEngineStep2();
				// This flag is set only after InitEngineStep2 returns. It gates InitEngineStep1 on
				// later Loaded events and gates the frame preview refresh in SetTotalTalmedorInfo.
				m_bLoadedBurnerStep2 = true;
			}
		}

		/// <summary>
		/// One poll of the burn. The timer is stopped first so that no second tick runs while this
		/// handler shows a modal window. It is restarted at the end only while the burn continues,
		/// because every path that ends the burn returns before that point. Each tick sends the
		/// window handle once, reads the cancel and error flags, handles a user cancel, then either
		/// updates progress or finishes.
		/// </summary>
		private void UpdateProgressTimer(object sender, EventArgs e)
		{
			m_progressTimer.Stop();

			// The progress dialog's window handle is passed to the engine once per progress dialog.
			// The handle exists only after ShowDialog has shown the window, which is why this is
			// done on the first tick and not in SetupBlockingProgressBar.
			if (m_bWinHandSet == false)
			{
				m_bWinHandSet = true;
				IntPtr wh = m_progressDialog.Handle;
				BurnerEngine.m_ExportBurnerTab.SetWindowHandle(wh.ToInt32());	
			}	
			
			// If either engine flag is non-zero, the tick goes straight to the ending branch
			// below.
			int nbCancelled = BurnerEngine.m_ExportBurnerTab.GetBurnCancelledByUser();
			int nbError = BurnerEngine.m_ExportBurnerTab.GetBurnTerminatedByError();
			if (nbError != 0)			
			{				
				m_bErrorBurn = true;
			}			
			else
			{
				m_bErrorBurn = false;
			}
			
			if( !m_bErrorBurn && nbCancelled == 0)
			{

				// check if user has cancel the burning
				if (m_bProgBar.IsCancelled == true )
				{
					
					// The user pressed cancel on the bar, so confirm before stopping the engine.
					YesNoMessageWindow cancelBurnMessage = new YesNoMessageWindow(Properties.Resources.ShareBurnerTabCancelBurnWarningMessage);
					Dialog ownerWindow = VisualTreeWalker.FindVisualParent<Dialog>(this);
					if (ownerWindow != null)
					{
						cancelBurnMessage.Owner = ownerWindow;
						cancelBurnMessage.WindowStartupLocation = WindowStartupLocation.CenterOwner;
					}
					else
					{
						cancelBurnMessage.WindowStartupLocation = WindowStartupLocation.CenterScreen;
					}

					cancelBurnMessage.ShowDialog();
					if (cancelBurnMessage.closedState == (int)YesNoMessageWindow.enClosedState.adsOK)
					{
						m_bBurningInProgress = false;
						BurnerEngine.m_ExportBurnerTab.CancelBurn();
						m_isBurnTerminated = true;
						
						m_progressDialog.Close();
						return;
					}  
					else
					{
						m_isBurnTerminated = false;
						
						// create a new blocking progress bar instead of the last one
						// which current has total progress completed
						m_progressDialog.Content = null;
                        // A new bar replaces the one whose IsCancelled was set, so the check on
                        // the next tick reads the new bar.
                        m_bProgBar = null;
                        m_bProgBar = new Toolbox.BlockingProgressBar();
                        m_progressDialog.Content = m_bProgBar;
						
					}	    
				}    	
            
				// Zero means the burn is still running; any other value means it has completed.
				int nr = BurnerEngine.m_ExportBurnerTab.GetBurnCompleted();

				// not complete yet, need to increment total progress by one step
				if (nr == 0)  
				{
					//burning not completed yet						
					m_isBurnTerminated = false;
					// The engine percentage, for example 37.5, becomes 0.375 on the bar below.
					m_dProgressPercent = BurnerEngine.m_ExportBurnerTab.GetOverallProgressPercentage();

					//disable close button and cancel button at media eject stage, otherwise will crash
					ExportBurnerTabLib._MVBURNER_BURN_MESSAGE mgKind;
					mgKind = BurnerEngine.m_ExportBurnerTab.GetBurnProgressStatus();
					if (mgKind == ExportBurnerTabLib._MVBURNER_BURN_MESSAGE.MVBURN_MESSAGE_MEDIA_EJECT)
					{
						// Exceptions from enabling or disabling the controls are ignored so that
						// the poll continues.
						try
						{
                            m_progressDialog.EnableClose(false);
                            m_bProgBar.EnableCancelBtn(false);
						}
						catch(Exception)
						{
						}
					}
					else
					{
						try
						{
                            m_progressDialog.EnableClose(true);
                            m_bProgBar.EnableCancelBtn(true);
						}
						catch(Exception)
						{
						}
					}

					m_bProgBar.SetProgressBarValue(m_dProgressPercent/100);
					//the progress numbers(page1/page10)
					String strMsg = BurnerEngine.m_ExportBurnerTab.GetBurnProgressMessage() + "\n";
					strMsg += Properties.Resources.ShareBurnerTabTotalBurningProgMessageFormat(m_dProgressPercent);
					m_bProgBar.SetProgressLabel(strMsg);
				}
				else  // complete, close the blocking progrss dialog,end
				{
					try
					{
                        m_progressDialog.EnableClose(true);
                        m_bProgBar.EnableCancelBtn(true);
					}
					catch(Exception)
					{
					}

					//burning completed
                    m_dProgressPercent = 100.0;
					// Completion sets the bar to 100% whatever the last engine percentage was.
					m_bProgBar.SetProgressBarValue(m_dProgressPercent/100);

					String strMsg = BurnerEngine.m_ExportBurnerTab.GetBurnProgressMessage() + "\n";
					strMsg += Properties.Resources.ShareBurnerTabTotalBurningProgMessageFormat(m_dProgressPercent);
					m_bProgBar.SetProgressLabel(strMsg);
					m_isBurnTerminated = true;

					// m_isBurnTerminated is already true, so the Closing handler skips the cancel
					// prompt and cleans up the temporary folder.
					m_progressDialog.Close();
					
					MessageBox.Show(m_progressDialog,Properties.Resources.ShareBurnerTabBurningCompletedSuccessfulMessageBoxMessage,Properties.Resources.ShareBurnerTabBurningCompletedSuccessfulMessageBoxTitle, MessageBoxButton.OK);
					return;
				}
			}
			else //when switching back from the other tab
			{
				//output cancelled by system/error
				//get the cancelled reason
				if (nbCancelled != 0)//cancelled by other tab
				{
					// Marking the burn ended before the close keeps the Closing handler from
					// prompting.
					m_isBurnTerminated = true;
					MessageBox.Show(m_progressDialog,Properties.Resources.ShareBurnerTabBurningCancelledMessageBoxMessage,Properties.Resources.ShareBurnerTabBurningCancelledMessageBoxTitle, MessageBoxButton.OK);
					m_progressDialog.Close();
					return;					
				}
				else if (m_bErrorBurn) //burning error
				{                    
					System.String errMsg = "";
					// The engine's last error code picks the message; unlisted codes get the
					// generic burn-error text.
					ExportBurnerTabLib._MVBURNER_ERROR errorCode = BurnerEngine.m_ExportBurnerTab.GetLastErrorCode();
					switch (errorCode)
					{
						case ExportBurnerTabLib._MVBURNER_ERROR.MVBURNER_ERROR_BURN_FILE_MISSING:
							errMsg = Properties.Resources.ShareBurnerTabstrBurnErrorMessageBurnFileMissing; 
							break;
						case ExportBurnerTabLib._MVBURNER_ERROR.MVBURNER_ERROR_CONFIG_MISSING:
							errMsg = Properties.Resources.ShareBurnerTabstrBurnErrorMessageConfigMissing;
							break;
						case ExportBurnerTabLib._MVBURNER_ERROR.MVBURNER_ERROR_DEVICE_BUSY:
							errMsg = Properties.Resources.ShareBurnerTabstrBurnErrorMessageDeviceBusy;
							break;
						case ExportBurnerTabLib._MVBURNER_ERROR.MVBURNER_ERROR_DEVICE_IN_USE:
							errMsg = Properties.Resources.ShareBurnerTabstrBurnErrorMessageDeviceInUse;
							break;
						case ExportBurnerTabLib._MVBURNER_ERROR.MVBURNER_ERROR_NO_BURNING_DEVIE:
							errMsg = Properties.Resources.ShareBurnerTabstrBurnErrorMessageNoBurningDevice;
							break;
						case ExportBurnerTabLib._MVBURNER_ERROR.MVBURNER_ERROR_NO_MEDIUM:
							errMsg = Properties.Resources.ShareBurnerTabstrBurnErrorMessageNoDisc;
							break;
						case ExportBurnerTabLib._MVBURNER_ERROR.MVBURNER_ERROR_NOT_DVD_BURNER:
							errMsg = Properties.Resources.ShareBurnerTabstrBurnErrorMessageNotDVDBurner;
							break;
						case ExportBurnerTabLib._MVBURNER_ERROR.MVBURNER_ERROR_NOT_SVCD_BURNER:
							errMsg = Properties.Resources.ShareBurnerTabstrBurnErrorMessageNotSVCDBurner;
							break;
						case ExportBurnerTabLib._MVBURNER_ERROR.MVBURNER_ERROR_NOT_VCD_BURNER:
							errMsg = Properties.Resources.ShareBurnerTabstrBurnErrorMessageNotVCDBurner;
							break;
						case ExportBurnerTabLib._MVBURNER_ERROR.MVBURNER_ERROR_UNKNOWN:
							errMsg = Properties.Resources.ShareBurnerTabstrBurnErrorMessageUnknownError;
							break;
						case ExportBurnerTabLib._MVBURNER_ERROR.MVBURNER_ERROR_IMPORT_FAILED:
							errMsg = Properties.Resources.ShareBurnerTabstrBurnErrorMessageImportFailed;
							break;
						case ExportBurnerTabLib._MVBURNER_ERROR.MVBURNER_ERROR_INTERNAL:
							errMsg = Properties.Resources.ShareBurnerTabstrBurnErrorMessageInternalError;
							break;
						default:
							errMsg = Properties.Resources.ShareBurnerTabstrBurnErrorMessageError;
							break;
					}
					
					m_isBurnTerminated = true;
					MessageBox.Show(m_progressDialog,errMsg,Properties.Resources.ShareBurnerTabstrBurnErrorMessageBurnError,MessageBoxButton.OK);
					m_progressDialog.Close();
	                return;
				}			

			}
            // Reached only while the burn continues, including after a declined cancel.
            m_progressTimer.Start();
		}
		
		/// <summary>
		/// Summarises the TV systems of video sources only, ignoring images. Returns -1 if any
		/// video is unknown or no video is classified, 2 when NTSC and PAL are mixed, 1 for all PAL
		/// and 0 for all NTSC. Values other than -1, 0 and 1 are skipped. Example: two PAL and one
		/// NTSC give 2; one PAL and one unknown give -1.
		/// </summary>
		private int DescribeSourceVideoTVSystem()
		{
			int NTSC = 0;
			int PAL = 0;
			int UNKNOWN = 0;
			
			foreach(SourceInfo sourceInfo in m_sourceList)
			{
				if(sourceInfo.BIsVideo == true)
				{	
					switch(sourceInfo.LHeight_TVSystem)
					{
						// unknown	
						case -1: UNKNOWN += 1 ; break;	
						// NTSC
						case 0: NTSC += 1; break;
						// PAL
						case 1: PAL += 1; break;
						// error not register
						default : continue;
					}					
				}
			}
			
			if(UNKNOWN >0)
			{
				return -1;
			}
			if(PAL > 0)
			{
				if(NTSC > 0)
				{
					return 2;
				}
				// all PAL
				return 1;				
			}
			else if(NTSC > 0)
			{
				// all NTSC
				return 0;
			}
			return -1;			
		}

		private UInt32 ConvertColorValueToInt(Brush FontColor)
		{
			SolidColorBrush solidBrush = (SolidColorBrush)FontColor;
			System.Windows.Media.Color color = solidBrush.Color;
			byte nColorR = color.R;
			byte nColorG = color.G;
			byte nColorB = color.B;
			UInt32 val = ((uint)nColorB << 16) + ((uint)nColorG << 8) + (uint) nColorR;
			return val;
		}

		/// <summary>
		/// Unpacks a color with red in the low byte, green in the next and blue in the third,
		/// ignoring the top byte, into an opaque brush. Example: 0x00FF8000 gives R 0x00, G 0x80
		/// and B 0xFF.
		/// </summary>
		private Brush ConvertColorValueToBrush(UInt32 nColor)
		{
			System.Windows.Media.Color chosenColor = new System.Windows.Media.Color();
			chosenColor.A = 255;
			chosenColor.R = (byte)(nColor & 0x000000FF);
			chosenColor.G = (byte)((nColor & 0x0000FF00) >> 8);
			chosenColor.B = (byte)((nColor & 0x00FF0000) >> 16);
			SolidColorBrush chosenSolidBrush = new SolidColorBrush(chosenColor);
			return chosenSolidBrush;
		}

		/// <summary>
		/// Returns the engine index of the named theme, or -1 if it is absent. With duplicate names
		/// the last match in themeList wins, because the loop does not stop early.
		/// </summary>
		private int GetThemeIndex(string themeName)
		{
			int retIndex=-1;
			for (int i = 0; i < themeList.Count; ++i)
			{
				ThemeNames iTheme = (ThemeNames)themeList[i];
				if (themeName == iTheme.ThemeName)
				{
					retIndex = iTheme.Index;
				}
			}
			return retIndex;
		}

		/// <summary>
		/// Clips the label to the preview screen. The clip's top-left corner is the screen's origin
		/// expressed in the label's coordinates, and its size is the screen's size minus its right
		/// margin. Example: a label placed 30 right and 20 down inside the screen gets a clip
		/// starting at (-30, -20).
		/// </summary>
		private void ClipDVDLabel1()
		{
			GeneralTransform relativePos = GridPreviewScreen.TransformToDescendant(DVDLabel1);
			Point topLeftPoint = relativePos.Transform(new Point(0,0));
			double marginRight = GridPreviewScreen.Margin.Right;
			Size labelSize = new Size(GridPreviewScreen.ActualWidth - marginRight, GridPreviewScreen.ActualHeight);
			RectangleGeometry clip = new RectangleGeometry(new Rect(topLeftPoint, labelSize));
			DVDLabel1.Clip = clip;
		}

		/// <summary>
		/// Same clipping as ClipDVDLabel1, for label 2.
		/// </summary>
		private void ClipDVDLabel2()
		{
			GeneralTransform relativePos = GridPreviewScreen.TransformToDescendant(DVDLabel2);
			Point topLeftPoint = relativePos.Transform(new Point(0,0));
			double marginRight = GridPreviewScreen.Margin.Right;
			Size labelSize = new Size(GridPreviewScreen.ActualWidth - marginRight, GridPreviewScreen.ActualHeight);
			RectangleGeometry clip = new RectangleGeometry(new Rect(topLeftPoint, labelSize));
			DVDLabel2.Clip = clip;
		}

		private void ClipDVDLabel3()
		{
			GeneralTransform relativePos = GridPreviewScreen.TransformToDescendant(DVDLabel3);
			Point topLeftPoint = relativePos.Transform(new Point(0,0));
			double marginRight = GridPreviewScreen.Margin.Right;
			Size labelSize = new Size(GridPreviewScreen.ActualWidth - marginRight, GridPreviewScreen.ActualHeight);
			RectangleGeometry clip = new RectangleGeometry(new Rect(topLeftPoint, labelSize));
			DVDLabel3.Clip = clip;
		}

		private void ClipDVDLabel4()
		{
			GeneralTransform relativePos = GridPreviewScreen.TransformToDescendant(DVDLabel4);
			Point topLeftPoint = relativePos.Transform(new Point(0,0));
			double marginRight = GridPreviewScreen.Margin.Right;
			Size labelSize = new Size(GridPreviewScreen.ActualWidth - marginRight, GridPreviewScreen.ActualHeight);
			RectangleGeometry clip = new RectangleGeometry(new Rect(topLeftPoint, labelSize));
			DVDLabel4.Clip = clip;
		}

		/// <summary>
		/// Disables the whole tab and shows the wait cursor on it and on the enclosing Dialog, if
		/// there is one; CloseWaitDialog undoes both.
		/// </summary>
		private void PopupWaitDialog()
		{
			Dialog dia = VisualTreeWalker.FindVisualParent<Dialog>(this);
			if (dia != null)
			{
				dia.Cursor = System.Windows.Input.Cursors.Wait;
			}
			this.IsEnabled = false;
			this.Cursor = System.Windows.Input.Cursors.Wait;
		}

		/// <summary>
		/// Re-enables the tab, explicitly enables a few child controls too, and restores the arrow
		/// cursors.
		/// </summary>
		private void CloseWaitDialog()
		{
			this.IsEnabled = true;
			hyplnkTVSystem.IsEnabled = true;
			borderInfo.IsEnabled = true;
			TxtSpaceInfoSpaceUsed.IsEnabled = true;
			TxtSpaceInfoSpaceAvailable.IsEnabled = true;
			this.Cursor = System.Windows.Input.Cursors.Arrow;
			Dialog dia = VisualTreeWalker.FindVisualParent<Dialog>(this);
			if (dia != null)
			{
				dia.Cursor = System.Windows.Input.Cursors.Arrow;
			}
		}

		/// <summary>
		/// Returns the file name without its extension from a backslash path: C:\Out\My Trip.mp4
		/// gives My Trip. A path with no backslash is returned unchanged, extension included, and
		/// null gives an empty string.
		/// </summary>
		private string GetTalmedorName(string talmedorPath)
		{
			string tmpName = talmedorPath;
			if (talmedorPath == null) return "";
			int pos0 = talmedorPath.LastIndexOf("\\");
			if (pos0 >= 0)
			{
				tmpName = talmedorPath.Substring(pos0+1, talmedorPath.Length - pos0 -1);
				int pos1 = tmpName.LastIndexOf(".");
				if (pos1 >= 0) tmpName = tmpName.Substring(0, pos1);
			}
			return tmpName;
		}
		/// <summary>
		/// Only the text box changes. The preview styling and the engine pick the title up later,
		/// through UpdateDiscTitle and CreateBurnerProject.
		/// </summary>
		public void SetDiscTitle(string discTitle)
		{
			HintedTxtBoxLabel.Text = discTitle;
		}
		/// <summary>
		/// Only stored here. UpdateThemeBackground shows it, and CreateBurnerProject sends it, with
		/// a blank path sent as null.
		/// </summary>
		public void SetThemeBackground(string themeBackground)
		{
			strThemeBackgroundPath = themeBackground;
		}
		/// <summary>
		/// Stores the frame index and asks the engine for that frame's display image. The result
		/// replaces strSelectedFramePath, which the preview uses and CreateBurnerProject sends to
		/// the engine.
		/// </summary>
		public void SetThemeFrame(uint selectedFrame)
		{
			intSelectedThemeFrame = selectedFrame;
			if (intSelectedThemeFrame < 0) intSelectedThemeFrame = 0;
			BurnerEngine.m_ExportBurnerTab.GetThemeFrameDisplayFileAt((int)intSelectedThemeFrame, ref strSelectedFramePath);
		}
		/// <summary>
		/// Sets all title font fields at once. logFontName is what the engine receives; the family,
		/// color, size, italic flag and weight style the preview. Nothing is redrawn until
		/// UpdateDiscTitle runs.
		/// </summary>
		public void SetTitleFont(string logFontName, string fontFamily, uint fontColor, int fontSize, bool fontStyle, int fontWeight,
			int fontAlign)
		{
			_strDiscTitleLogFont = logFontName;
			strDiscTitleFont = fontFamily;
			uintTitleColor = fontColor;
			intTitleFontSize = fontSize;
			bTitleFontStyle = fontStyle;
			intTitleFontWeight = fontWeight;
			intTitleFontAlign = fontAlign;
		}
		/// <summary>
		/// Label counterpart of SetTitleFont. The label fields take effect at the next
		/// UpdateThemeFramePreview and the next CreateBurnerProject.
		/// </summary>
		public void SetLabelFont(string logFontName, string fontFamily, uint fontColor, int fontSize, bool fontStyle, int fontWeight,
			int fontAlign)
		{
			_strLabelTextLogFont = logFontName;
			strLabelTextFont = fontFamily;
			uintLabelTextColor = fontColor;
			intLabelFontSize = fontSize;
			bLabelFontStyle = fontStyle;
			intLabelFontWeight = fontWeight;
			intLabelFontAlign = fontAlign;
		}
	}
}
