/*
 * Handles the visuals and music panels of the main window: adding media through a file dialog or
 * import add-ons loaded by reflection, removing selected visuals after a delete animation,
 * shuffling or sorting them, and finding missing project files again. Removal runs in two phases:
 * RemoveVisual snapshots the selection into _visualToRemove and starts storyboards, and the
 * completion handler of the last one deletes the items from the engine and the list. Locating one
 * missing file gives an old-to-new folder mapping. LocateOtherFiles2 applies that mapping to every
 * other missing visual, music file, title or credits background and watermark, then may call
 * ManualLocateMore, which loops back into the locate methods. Thumbnail generation is paused or
 * stopped around changes to the list and resumed afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace telviVel
{
	// Summary:
	//     Represents the interaction logic for MVMain.xaml.
	public partial class MVMain : Toolbox.PowerAwareWindow
	{
		// Summary:
		//     Changes when an item is selected in the combobox.
		private void cmbMainVisualAdd_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			// Entry 0 is the plain file-open command. Every later entry is an import add-on, and
			// entry k maps to position k-1 in _arrOptionsIndex, which InitImportAddon fills in the
			// same order it adds items.
			int nOption = cmbMainVisualAdd.SelectedIndex;
			// Resetting the index to -1 at the end of this handler raises this event again, and
			// that second call stops here.
			if (nOption == -1)
			{
				return;
			}
			Toolbox.Utils.MVLOG("Add visuals, optionIdx=" + nOption.ToString());
			CloseVisualWatermarkGuide();
			PauseMV();
			if (nOption == 0)
			{
				AddFileOpenVisual();
			}
			else
			{
				OpenImportMenu((uint)(nOption - 1));
			}
			// Clearing the selection means picking the same entry again still raises
			// SelectionChanged.
			cmbMainVisualAdd.SelectedIndex = -1;
			Toolbox.Utils.MVLOG("- done");
		}
		//
		// Summary:
		//     When a combobox dropdown is closed, sets a bool flag to true.
		private void comboboxDropDownClosed(object sender, System.EventArgs e)
		{
			_isComboboxDropDownClosed = true;
			_lastCombobox = sender as UIElement;
		}
		//
		// Summary:
		//     Adds the import add-ons to the combobox.
		private void InitImportAddon()
		{
			// Adds one combobox item per add-on that gives a menu string. The manager index i is
			// recorded in _arrOptionsIndex, so a combobox position still maps to the right manager
			// when some add-ons are skipped. For example, if manager 1 throws and manager 2 has no
			// menu string, managers 0 and 3 become entries 1 and 2.
			uint uCount;
			App.mvEngine.GetImportAddonManagerCount(out uCount);
			if (uCount > 0u)
			{
				for (uint i = 0u; i < uCount; i++)
				{
					uint uAddonId = 0u;
					try
					{
						App.mvEngine.GetImportAddonId(i, out uAddonId);
					}
					catch (Exception)
					{
						// An add-on whose id can't be read is left out of the menu rather than
						// stopping the loop.
						continue;
					}
					string sMenuText;
					if (App.mvEngine.GetManagerMenuStr(i, out sMenuText))
					{
						ComboBoxItem item = new ComboBoxItem();
						item.Style = (Style)Application.Current.Resources["SplitButtonComboBoxItemStyle"];
						item.Content = sMenuText;
						cmbMainVisualAdd.Items.Add(item);
						_arrOptionsIndex.Add(i);
					}
				}
			}
		}
		//
		// Summary:
		//     Gets the index of the selected list.
		private uint GetSelectedOption(int listIndex)
		{
			// For an index outside _arrOptionsIndex, a message box is shown and manager 0 is
			// returned, so the caller still goes ahead with that manager.
			uint uOption = 0u;
			if (_arrOptionsIndex.Count > listIndex)
			{
				uOption = (uint)Convert.ToInt32(_arrOptionsIndex[listIndex]);
			}
			else
			{
				System.Windows.Forms.MessageBox.Show("Error, wrong index");
			}
			return uOption;
		}
		//
		// Summary:
		//     Opens the Import menu when clicked on.
		private void OpenImportMenu(uint uIndex)
		{
			// Loads the add-on's UI assembly and uses the first exported type that has a public
			// ShowWindow method. Every path after that type is found returns, so no later type is
			// tried. Optional setters are only invoked when the type declares them.
			StopMainUIPreview();
			string sDllPath;
			if (!App.mvEngine.GetImportUIDllPath(GetSelectedOption((int)uIndex), out sDllPath))
			{
				System.Windows.Forms.MessageBox.Show("Failed to find addon UI dll");
				return;
			}
			Assembly addonAssembly = Assembly.LoadFrom(sDllPath);
			Type[] types = addonAssembly.GetExportedTypes();
			for (int t = 0; t < types.Length; t++)
			{
				Type addonType = types[t];
				MethodInfo showWindow = addonType.GetMethod("ShowWindow");
				if (showWindow == null)
				{
					continue;
				}
				// The instance is created from the type's full name and is later cast to Window.
				// The add-on type must therefore derive from Window, or the cast throws.
				object addon = addonAssembly.CreateInstance(addonType.ToString());

				string sOem = "";
				string sVarId = "";
				App.mvEngine.GetOemVarId(out sOem, out sVarId);
				MethodInfo setOemVarId = addonType.GetMethod("SetOemvarid");
				if (setOemVarId != null)
				{
					setOemVarId.Invoke(addon, new object[] { sOem, sVarId });
				}

				MethodInfo setSaveFolder = addonType.GetMethod("SetSaveFolder");
				if (setSaveFolder != null)
				{
					string sSaveFolder;
					App.mvEngine.GetLastStoreFolder(mvAppSDKLib.STORAGE_TYPE.ST_IMPORT_ADDON, out sSaveFolder);
					setSaveFolder.Invoke(addon, new object[] { sSaveFolder });
				}

				MethodInfo setBuyNowUrl = addonType.GetMethod("SetBuyNowURL");
				if (setBuyNowUrl != null)
				{
					string sUrl;
					App.mvEngine.GetServerURL(19u, "", out sUrl);
					setBuyNowUrl.Invoke(addon, new object[] { sUrl });
				}

				MethodInfo setCulture = addonType.GetMethod("SetResourcesCulture");
				if (setCulture != null)
				{
					setCulture.Invoke(addon, new object[] { Properties.Resources.Culture });
				}

				MethodInfo setProductName = addonType.GetMethod("SetProductName");
				if (setProductName != null)
				{
					setProductName.Invoke(addon, new object[] { App.mvEngine.MvAppTitle() });
				}

				Window addonWindow = (Window)addon;
				// Owning the window to this one and centering it on the owner keeps the add-on
				// dialog over the main window.
				addonWindow.Owner = this;
				addonWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
				showWindow.Invoke(addonWindow, null);
				Activate();

				// Results are read right after ShowWindow returns. Without GetImportFlag the
				// add-on's outcome is ignored and nothing is imported.
				MethodInfo getImportFlag = addonType.GetMethod("GetImportFlag");
				if (getImportFlag == null)
				{
					return;
				}
				object importFlag = getImportFlag.Invoke(addon, null);

				string sNewSaveFolder = "";
				MethodInfo getSaveFolder = addonType.GetMethod("GetSaveFolder");
				if (getSaveFolder != null)
				{
					// GetSaveFolder returns its value through an out parameter, which reflection
					// writes back into folderArgs[0]. When the method is absent, an empty folder
					// is stored.
					object[] folderArgs = new object[1];
					getSaveFolder.Invoke(addon, folderArgs);
					sNewSaveFolder = Convert.ToString(folderArgs[0]);
				}
				// The folder is stored before the import flag is checked, so it is kept even when
				// the user imported nothing.
				App.mvEngine.SetLastStoreFolder(mvAppSDKLib.STORAGE_TYPE.ST_IMPORT_ADDON, sNewSaveFolder);

				if (!Convert.ToBoolean(importFlag))
				{
					return;
				}
				MethodInfo getFilesCount = addonType.GetMethod("GetImportedFilesCount");
				if (getFilesCount == null)
				{
					return;
				}
				int nFilesCount = Convert.ToInt32(getFilesCount.Invoke(addon, null));
				if (nFilesCount <= 0)
				{
					return;
				}
				MethodInfo getFileAt = addonType.GetMethod("GetImportedFileAt");
				if (getFileAt == null)
				{
					return;
				}
				List<string> importedFiles = new List<string>();
				// fileArgs is reused for every call: slot 0 carries the index in, and slot 1
				// receives the out path. Only entries for which the call returns true are
				// collected.
				object[] fileArgs = new object[2];
				for (int n = 0; n < nFilesCount; n++)
				{
					fileArgs[0] = n;
					if (Convert.ToBoolean(getFileAt.Invoke(addon, fileArgs)))
					{
						importedFiles.Add(Convert.ToString(fileArgs[1]));
					}
				}

				string sDeviceName = "";
				MethodInfo getDeviceName = addonType.GetMethod("GetDeviceName");
				if (getDeviceName != null)
				{
					object[] deviceArgs = new object[1];
					getDeviceName.Invoke(addon, deviceArgs);
					sDeviceName = Convert.ToString(deviceArgs[0]);
				}
				LogBusinessInfo(sDeviceName);

				// When queueing succeeds, a blocking progress bar is shown and the timer is
				// started in the ADD_MEDIA state. Thumbnail generation is stopped first so it
				// doesn't compete with loading the media.
				if (!AppendMediaInQueue(importedFiles.ToArray()))
				{
					return;
				}
				SetupBlockingProgressBar(Properties.Resources.MVMainMsgLoadingMedia);
				m_timerState = MVMain.TIMERSTATE.ADD_MEDIA;
				App.mvThumbManager.StopThumbGenerating();
				m_timer.Start();
				return;
			}
		}
		//
		// Summary:
		//     Highlights the thumbnails when moving the sliders or using the timer
		private void HighlightThumbnails()
		{
			int nSrcId, nSegIndex;
			int nSelIndex = -1;
			double dSrcPos, dSegStart, dSegEnd;
			// The slider value is scaled by the muvee duration. A value of 0.25 on a 120-second
			// muvee looks up the segment at 30 seconds.
			double dTime = App.mvEngine.MuveeDuration * sldrMainTransportSlider.Value;
			App.mvEngine.GetTLSegSrcInfo(dTime, out nSrcId, out dSrcPos, out dSegStart, out dSegEnd, out nSegIndex);
			foreach (VisualSource vs in _visualSourceList)
			{
				if (vs.ID == nSrcId)
				{
					if (vs.IsVideo)
					{
						// For a video, the source position of that moment is saved on the item.
						vs.CurMVPrvLoc = dSrcPos;
					}
					nSelIndex = _visualSourceList.IndexOf(vs);
					break;
				}
			}
			listboxMainVisual.SelectedItems.Clear();
			if (nSelIndex >= 0 && nSelIndex < _visualSourceList.Count)
			{
				// Assumes the item's container has been generated. ScrollIntoViewCenter then
				// brings the highlighted thumbnail to the middle of the list.
				Toolbox.DragDropListBoxItem item = (Toolbox.DragDropListBoxItem)listboxMainVisual.ItemContainerGenerator.ContainerFromIndex(nSelIndex);
				item.IsSelected = true;
				listboxMainVisual.ScrollIntoViewCenter(listboxMainVisual.Items[nSelIndex]);
			}
		}
		//
		// Summary:
		//     Clears the visual highlights.
		private void ClearHighlightThumbnails()
		{
			listboxMainVisual.SelectedItems.Clear();
		}
		//
		// Summary:
		//     Removes a visual file.
		internal void RemoveVisual()
		{
			// _canRemoveVisual stays false from here until RemoveSelectedVisuals runs at the end
			// of the animation. This blocks a second removal while one is still animating.
			if (listboxMainVisual.SelectedItems.Count > 0 && _canRemoveVisual)
			{
				Storyboard sbDel = (Storyboard)FindResource("storyboardDelVisualSource");
				Storyboard sbDelLast = (Storyboard)FindResource("storyboardDelVisualSourceLast");
				// Unsubscribing before subscribing keeps the shared sbDelLast storyboard from
				// ending up with the handler attached twice after repeated removals.
				sbDelLast.Completed -= new EventHandler(delStoryBoard_Completed);
				sbDelLast.Completed += new EventHandler(delStoryBoard_Completed);
				// A fresh NameScope drops the names registered in a previous removal, so
				// RegisterName below doesn't clash with names that are already taken.
				NameScope.SetNameScope(this, new NameScope());
				App.mvThumbManager.PauseThumbGenerating();
				int nUnloaded = 0;
				_canRemoveVisual = false;
				if (_visualToRemove == null)
				{
					_visualToRemove = new VisualSourceList();
				}
				else
				{
					_visualToRemove.Clear();
				}
				// The selection is copied because the completion handler needs the same items
				// after the selection may have changed.
				foreach (VisualSource vs in listboxMainVisual.SelectedItems)
				{
					_visualToRemove.Add(vs);
				}
				foreach (VisualSource vs in _visualToRemove)
				{
					Toolbox.DragDropListBoxItem item = listboxMainVisual.ItemContainerGenerator.ContainerFromItem(vs) as Toolbox.DragDropListBoxItem;
					if (vs.IsInfoLoaded)
					{
						// Storyboards find their targets by name. Items with loaded info are named
						// by engine ID. Others get a running counter, so names stay unique: two
						// unloaded items become listBoxItemVisual_0 and listBoxItemVisual_1.
						item.Name = "listBoxItemVisual" + vs.ID.ToString();
					}
					else
					{
						item.Name = "listBoxItemVisual_" + nUnloaded.ToString();
						nUnloaded++;
					}
					RegisterName(item.Name, item);
					// Only the last item in selection order gets sbDelLast, whose Completed event
					// triggers the real deletion. All other items only animate.
					Storyboard sb = (listboxMainVisual.SelectedItems.IndexOf(vs) == listboxMainVisual.SelectedItems.Count - 1) ? sbDelLast : sbDel;
					foreach (AnimationTimeline anim in sb.Children)
					{
						Storyboard.SetTargetName(anim, item.Name);
					}
					// Begins the storyboard with this window as the name scope owner, where the
					// target names were registered.
					sb.Begin(this);
				}
			}
		}
		//
		// Summary:
		//     Removes all visuals.
		internal void RemoveVisualAll()
		{
			// Delegates to the list's AutoRemoveBadFiles in FILE_MISSING mode. Which items go is
			// decided there.
			_visualSourceList.AutoRemoveBadFiles(BADFILE_MODE.FILE_MISSING);
		}
		//
		// Summary:
		//     Removes the selected visuals.
		private void RemoveSelectedVisuals()
		{
			foreach (VisualSource vs in _visualToRemove)
			{
				// Items whose info never loaded have no engine media, so they are only taken out
				// of the UI list.
				if (vs.IsInfoLoaded)
				{
					App.mvEngine.DeleteMedia(vs.ID);
				}
				_visualSourceList.Remove(vs);
			}
			// Re-enables removal and resumes the thumbnail generation that RemoveVisual paused.
			_canRemoveVisual = true;
			App.mvThumbManager.ResumeThumbGenerating();
		}
		//
		// Summary:
		//     Locates the selected visual file.
		internal void LocateVisual()
		{
			// Works only when exactly one visual is selected. Otherwise it does nothing.
			if (listboxMainVisual.SelectedItems.Count == 1)
			{
				VisualSource vs = (VisualSource)listboxMainVisual.SelectedItems[0];
				LocateVisual(vs);
			}
		}
		//
		// Summary:
		//     Locates the given visual file and relocates other missing files.
		internal void LocateVisual(VisualSource vs)
		{
			m_openFileDlg = null;
			// An empty return means the dialog was cancelled, and nothing changes. After a
			// successful pick, the old and new paths give a folder mapping that is used to find
			// other missing files.
			string sNewPath = OpenLocateMissingFileDlg(vs.FileName, m_sPrevPictureFolder);
			if (sNewPath != "")
			{
				// The old path is saved before ReloadVisual overwrites vs.FilePath, because
				// GetFolderPathChange needs both paths.
				string sOldPath = vs.FilePath;
				ReloadVisual(sNewPath, vs);
				string sOldFolder, sChangedFolder;
				GetFolderPathChange(out sOldFolder, out sChangedFolder, sOldPath, sNewPath);
				LocateOtherFiles2(sOldFolder, sChangedFolder);
			}
		}
		//
		// Summary:
		//     Locates the music file by choosing the selected music list item.
		internal void LocateMusic()
		{
			if (listboxMainMusic.SelectedItems.Count == 1)
			{
				MusicSource ms = (MusicSource)listboxMainMusic.SelectedItems[0];
				LocateMusic(ms);
			}
		}
		//
		// Summary:
		//     Locates the given music file and relocates other missing files.
		internal void LocateMusic(MusicSource ms)
		{
			string sOldPath = ms.FilePath;
			// Takes the text after the last backslash. For example, C:\Music\song.mp3 gives
			// song.mp3, which the dialog then offers as its filter.
			string sFileName = sOldPath.Substring(sOldPath.LastIndexOf("\\") + 1);
			string sNewPath = OpenLocateMissingFileDlg(sFileName, m_sPrevMusicFolder);
			if (sNewPath != "")
			{
				ReloadMusic(sNewPath, ms);
				string sOldFolder, sChangedFolder;
				GetFolderPathChange(out sOldFolder, out sChangedFolder, sOldPath, sNewPath);
				LocateOtherFiles2(sOldFolder, sChangedFolder);
			}
		}
		//
		// Summary:
		//     Locating the TC background image.
		internal void LocateTCBackgroundImage(bool bTitle, string oldPath)
		{
			// Same flow as for visuals: pick the file, write the new path into the title or
			// credits settings, then try the mapped folder for the rest.
			string sNewPath = OpenLocateMissingFileDlg(GetFileName(oldPath), m_sPrevPictureFolder);
			if (sNewPath != "")
			{
				ResetTCBackgroundImagePath(bTitle, sNewPath);
				string sOldFolder, sChangedFolder;
				GetFolderPathChange(out sOldFolder, out sChangedFolder, oldPath, sNewPath);
				LocateOtherFiles2(sOldFolder, sChangedFolder);
			}
		}
		//
		// Summary:
		//     Locating the watermark image.
		internal void LocateWatermarkImage(string oldPath)
		{
			string sNewPath = OpenLocateMissingFileDlg(GetFileName(oldPath), m_sPrevPictureFolder);
			if (sNewPath != "")
			{
				ResetWatermarkImagePath(sNewPath);
				string sOldFolder, sChangedFolder;
				GetFolderPathChange(out sOldFolder, out sChangedFolder, oldPath, sNewPath);
				LocateOtherFiles2(sOldFolder, sChangedFolder);
			}
		}
		//
		// Summary:
		//     Opening the dialog to locate a file that is missing.
		private string OpenLocateMissingFileDlg(string sFileName, string sInitialDir)
		{
			// The dialog is kept in m_openFileDlg. The first filter entry shows only files with
			// the missing file's exact name, and the second shows everything. For a.jpg the filter
			// is a.jpg|a.jpg|*.*|*.*.
			m_openFileDlg = new System.Windows.Forms.OpenFileDialog();
			m_openFileDlg.InitialDirectory = sInitialDir;
			m_openFileDlg.Multiselect = false;
			m_openFileDlg.Title = Properties.Resources.MVGeneralBtnLocateMissingFile;
			m_openFileDlg.Filter = sFileName + "|" + sFileName + "|*.*|*.*";
			m_bFileDialogOpened = true;
			System.Windows.Forms.DialogResult result = m_openFileDlg.ShowDialog();
			// Focus returns to this window after the dialog closes. Cancel returns an empty
			// string, which every caller checks for.
			Focus();
			if (result == System.Windows.Forms.DialogResult.OK)
			{
				return m_openFileDlg.FileName;
			}
			return "";
		}
		//
		// Summary:
		//     Returns the file name from the full path.
		private string GetFileName(string sPath)
		{
			string sFileName = "";
			if (sPath != null)
			{
				// A path without a backslash gives LastIndexOf -1, so the whole string is
				// returned. A null path gives an empty name.
				int nPos = sPath.LastIndexOf("\\");
				sFileName = sPath.Substring(nPos + 1);
			}
			return sFileName;
		}
		//
		// Summary:
		//     Gets the old and new folder so that missing files (media, picture etc) can be
		//     [located.]
		private void GetFolderPathChange(out string sOldFolder, out string sChangedFolder, string sOldPath, string sNewPath)
		{
			// Walks up the new path while the old path still ends with the same directories and
			// file name. What is left before that shared tail is the old and the new folder. For
			// example, old C:\Old\Photos\Trip\a.jpg and new D:\New\Photos\Trip\a.jpg share
			// \Photos\Trip\a.jpg, so the result is C:\Old and D:\New.
			Toolbox.Utils.MVLOG("GetFolderPathChange: oldpath=" + sOldPath + ", newpath=" + sNewPath);
			int nPos = sNewPath.LastIndexOf("\\");
			string sParent = sNewPath.Substring(0, nPos + 1);
			string sTail = sNewPath.Substring(nPos + 1);
			string sLastDir = "";
			bool bMatching = true;
			while (bMatching)
			{
				sParent = sParent.TrimEnd('\\');
				nPos = sParent.LastIndexOf("\\");
				// Stops at the root, where no backslash is left or only a leading one.
				if (nPos == -1 || nPos == 0)
				{
					bMatching = false;
				}
				else
				{
					// The directory split off here is tested as part of the shared tail. If it
					// doesn't match, the loop ends and it is put back into the new folder below.
					sLastDir = sParent.Substring(nPos);
					sParent = sParent.Substring(0, nPos + 1);
					sTail = sTail.TrimStart('\\');
					sTail = sLastDir + "\\" + sTail;
					bMatching = sOldPath.EndsWith(sTail);
				}
			}
			sLastDir = sLastDir.TrimStart('\\');
			sParent = sParent.TrimEnd('\\');
			sParent += "\\";
			// Adds the last tested directory back onto the parent. In the example, D:\ plus New
			// gives D:\New, whose length then marks where the shared tail begins.
			sParent = Path.Combine(sParent, sLastDir);
			string sCommonPart = sNewPath.Substring(sParent.Length);
			// Both folders are the paths with the shared tail cut off. In the example this is
			// C:\Old and D:\New.
			sOldFolder = sOldPath.Substring(0, sOldPath.Length - sCommonPart.Length);
			sChangedFolder = sNewPath.Substring(0, sNewPath.Length - sCommonPart.Length);
		}
		//
		// Summary:
		//     Sets the new path, checks to see if the file exists and returns.
		private bool IsFileRelocated(string sOldFolder, string sChangedFolder, string sOrigPath, out string sNewPath)
		{
			sNewPath = "";
			// Only files under the old folder are mapped. For example, with C:\Old mapped to
			// D:\New, C:\Old\Music\b.mp3 becomes D:\New\Music\b.mp3, and the method returns true
			// only if that file exists.
			if (sOrigPath.StartsWith(sOldFolder))
			{
				string sRelative = sOrigPath.Substring(sOldFolder.Length);
				sRelative = sRelative.TrimStart('\\');
				sChangedFolder = sChangedFolder.TrimEnd('\\');
				sChangedFolder += "\\";
				sNewPath = Path.Combine(sChangedFolder, sRelative);
				return File.Exists(sNewPath);
			}
			return false;
		}
		//
		// Summary:
		//     Asks the user whether missing files should be located automatically.
		private bool ConfirmAutoLocate()
		{
			return System.Windows.Forms.DialogResult.Yes == System.Windows.Forms.MessageBox.Show(Properties.Resources.MVMainMsgAutoLocateFilePrompt, Properties.Resources.MVGeneralBtnLocateMissingFile, System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question);
		}
		//
		// Summary:
		//     Locates other missing files.
		private void LocateOtherFiles2(string sOldFolder, string sNewFolder)
		{
			// Goes through visuals, music, title background, credits background and watermark, in
			// that order. The user is asked only once, at the first file that can be mapped.
			// Answering No stops all later categories and skips the manual follow-up. Files that
			// can't be mapped set bStillMissing, and missingType keeps the category of the last
			// one found.
			bool bConfirmed = false;
			bool bCancelled = false;
			bool bStillMissing = false;
			mvAppSDKLib.MISSING_FILE_TYPE missingType = default(mvAppSDKLib.MISSING_FILE_TYPE);
			string sNewPath = "";

			foreach (VisualSource vs in _visualSourceList)
			{
				// A file counts as missing when it is flagged as missing or isn't found on disk.
				if (vs.IsMissing || !File.Exists(vs.FilePath))
				{
					if (IsFileRelocated(sOldFolder, sNewFolder, vs.FilePath, out sNewPath))
					{
						if (!bConfirmed)
						{
							if (!ConfirmAutoLocate())
							{
								bCancelled = true;
								break;
							}
							bConfirmed = true;
						}
						// Reloads at the mapped path, which IsFileRelocated has already checked
						// for existence.
						ReloadVisual(sNewPath, vs);
					}
					else
					{
						bStillMissing = true;
						missingType = mvAppSDKLib.MISSING_FILE_TYPE.MFT_IMAGE;
					}
				}
			}

			// Music is skipped if the user declined while visuals were being processed.
			if (!bCancelled)
			{
				foreach (MusicSource ms in _musicList)
				{
					if (ms.IsMissing || !File.Exists(ms.FilePath))
					{
						if (IsFileRelocated(sOldFolder, sNewFolder, ms.FilePath, out sNewPath))
						{
							if (!bConfirmed)
							{
								if (!ConfirmAutoLocate())
								{
									bCancelled = true;
									break;
								}
								bConfirmed = true;
							}
							ReloadMusic(sNewPath, ms);
						}
						else
						{
							bStillMissing = true;
							missingType = mvAppSDKLib.MISSING_FILE_TYPE.MFT_MUSIC;
						}
					}
				}
			}

			string sTitleBgPath;
			// A No answer for one background doesn't break a loop. It only sets bCancelled, which
			// skips the later checks.
			if (!bCancelled && IsTCBackgroundImageMissing(true, out sTitleBgPath))
			{
				if (IsFileRelocated(sOldFolder, sNewFolder, sTitleBgPath, out sNewPath))
				{
					if (!bConfirmed)
					{
						if (ConfirmAutoLocate())
						{
							bConfirmed = true;
						}
						else
						{
							bCancelled = true;
						}
					}
					if (!bCancelled)
					{
						ResetTCBackgroundImagePath(true, sNewPath);
					}
				}
				else
				{
					bStillMissing = true;
					missingType = mvAppSDKLib.MISSING_FILE_TYPE.MFT_TITLE_BG;
				}
			}

			string sCreditsBgPath;
			if (!bCancelled && IsTCBackgroundImageMissing(false, out sCreditsBgPath))
			{
				if (IsFileRelocated(sOldFolder, sNewFolder, sCreditsBgPath, out sNewPath))
				{
					if (!bConfirmed)
					{
						if (ConfirmAutoLocate())
						{
							bConfirmed = true;
						}
						else
						{
							bCancelled = true;
						}
					}
					if (!bCancelled)
					{
						ResetTCBackgroundImagePath(false, sNewPath);
					}
				}
				else
				{
					bStillMissing = true;
					missingType = mvAppSDKLib.MISSING_FILE_TYPE.MFT_CREDITS_BG;
				}
			}

			string sWatermarkPath;
			if (!bCancelled && IsWatermarkImageMissing(out sWatermarkPath))
			{
				if (IsFileRelocated(sOldFolder, sNewFolder, sWatermarkPath, out sNewPath))
				{
					if (!bConfirmed)
					{
						if (ConfirmAutoLocate())
						{
							bConfirmed = true;
						}
						else
						{
							bCancelled = true;
						}
					}
					if (!bCancelled)
					{
						ResetWatermarkImagePath(sNewPath);
					}
				}
				else
				{
					bStillMissing = true;
					missingType = mvAppSDKLib.MISSING_FILE_TYPE.MFT_WATERMARK;
				}
			}

			// Opens the locate dialog for one remaining missing file of the last recorded
			// category. A successful locate there calls this method again, so the user is guided
			// through the remaining files.
			if (!bCancelled && bStillMissing)
			{
				ManualLocateMore(missingType);
			}

			// Restarts thumbnail generation so the reloaded files get fresh thumbnails.
			if (_bBGMediaLoad)
			{
				App.mvThumbManager.StopThumbGenerating();
				App.mvThumbManager.StartThumbGenerating();
			}
		}
		//
		// Summary:
		//     Manually locate more media in the project.
		private void ManualLocateMore(mvAppSDKLib.MISSING_FILE_TYPE type)
		{
			// Each case opens the locate flow for the first file of that kind that is still
			// missing, then returns. MFT_VIDEO is handled like MFT_IMAGE, because both live in the
			// visual list.
			switch (type)
			{
				case mvAppSDKLib.MISSING_FILE_TYPE.MFT_IMAGE:
				case mvAppSDKLib.MISSING_FILE_TYPE.MFT_VIDEO:
					foreach (VisualSource vs in _visualSourceList)
					{
						if (vs.IsMissing || !File.Exists(vs.FilePath))
						{
							LocateVisual(vs);
							return;
						}
					}
					break;
				case mvAppSDKLib.MISSING_FILE_TYPE.MFT_MUSIC:
					foreach (MusicSource ms in _musicList)
					{
						if (ms.IsMissing || !File.Exists(ms.FilePath))
						{
							LocateMusic(ms);
							return;
						}
					}
					break;
				case mvAppSDKLib.MISSING_FILE_TYPE.MFT_TITLE_BG:
				case mvAppSDKLib.MISSING_FILE_TYPE.MFT_CREDITS_BG:
					{
						// Title and credits share one path. The flag picks which text settings are
						// read.
						bool bTitle = type == mvAppSDKLib.MISSING_FILE_TYPE.MFT_TITLE_BG;
						string sBgPath;
						if (IsTCBackgroundImageMissing(bTitle, out sBgPath))
						{
							LocateTCBackgroundImage(bTitle, sBgPath);
						}
					}
					break;
				case mvAppSDKLib.MISSING_FILE_TYPE.MFT_WATERMARK:
					{
						string sWatermarkPath;
						if (IsWatermarkImageMissing(out sWatermarkPath))
						{
							LocateWatermarkImage(sWatermarkPath);
						}
					}
					break;
			}
		}
		//
		// Summary:
		//     Reloads a visual file.
		internal void ReloadVisual(string sPath, VisualSource vs)
		{
			// The thumbnail is reset to the default picture first. A picture uses its own file as
			// the backing thumbnail source. A video keeps its saved thumbnail only if that file
			// still exists.
			vs.FilePath = sPath;
			vs.IsMissing = false;
			if (!vs.IsVideo)
			{
				vs.ThumbPathBack = vs.FilePath;
			}
			else if (!File.Exists(vs.ThumbPathBack))
			{
				vs.ThumbPathBack = "";
			}
			vs.ThumbPath = "";
			vs.ThumbImg = _defaultPicThumb;
			// When a thumbnail had been loaded before, a picture reloads it at once, and a video
			// points back to its saved thumbnail file.
			if (vs.IsThumbLoaded)
			{
				if (!vs.IsVideo)
				{
					vs.ThumbLoad();
				}
				else
				{
					vs.ThumbPath = vs.ThumbPathBack;
				}
			}
			if (vs.IsInfoLoaded)
			{
				// Only media already in the engine has an ID whose source path can be reset.
				App.mvEngine.ResetSrcPath(vs.ID, sPath);
			}
			// When background media loading is off, the thumbnail manager loads this visual
			// directly. Otherwise LocateOtherFiles2 restarts generation for all items.
			if (!_bBGMediaLoad)
			{
				App.mvThumbManager.LoadVisual(vs);
			}
		}
		//
		// Summary:
		//     Reloads the music file in the business branding music list.
		private void ReloadMusic(string file, MusicSource mSource)
		{
			// The old duration is read before LoadMusic replaces it, so the total can be adjusted
			// by the difference. For example, 3:00 becomes 3:20, and the total grows by 0:20.
			TimeSpan oldDuration = mSource.FileDuration;
			if (LoadMusic(file, false, mSource))
			{
				// The reloaded duration replaces the old one in the music list total.
				_musicList.TotalDuration += mSource.FileDuration - oldDuration;
				MusicSource selected = listboxMainMusic.SelectedItems.Count > 0 ? (MusicSource)listboxMainMusic.SelectedItems[0] : null;
				if (selected == mSource)
				{
					int nIndex = listboxMainMusic.SelectedIndex;
					// Clearing and restoring the index raises SelectionChanged again, so anything
					// bound to the selected music shows the reloaded file.
					listboxMainMusic.SelectedIndex = -1;
					listboxMainMusic.SelectedIndex = nIndex;
				}
			}
		}
		//
		// Summary:
		//     Resets the title or credits background image path.
		private void ResetTCBackgroundImagePath(bool bTitle, string sNewPath)
		{
			string sFontName;
			uint uFontSize, uFontColor;
			string sText;
			uint uBgType, uBgColor;
			string sBgPath;
			int nEffect;
			uint uDuration;
			int nAlign;
			// Index 1 selects the title settings and 0 the credits settings. All settings are read
			// and written back unchanged except the background path.
			App.mvEngine.GetTextSettings(bTitle ? 1 : 0, out sFontName, out uFontSize, out uFontColor, out sText, out uBgType, out uBgColor, out sBgPath, out nEffect, out uDuration, out nAlign);
			App.mvEngine.SetTextSettings(bTitle ? 1 : 0, sFontName, uFontSize, uFontColor, sText, uBgType, uBgColor, sNewPath, nEffect, uDuration, nAlign, 0);
		}
		//
		// Summary:
		//     Resets the watermark image path.
		private void ResetWatermarkImagePath(string sNewPath)
		{
			string sPath = "";
			Rect rcSource, rcTarget;
			double dOpacity;
			App.mvEngine.GetWatermarkInfo(out sPath, out rcSource, out rcTarget, out dOpacity);
			// Everything except the image path is carried over from the current watermark info.
			App.mvEngine.ApplyWatermarkInfo(sNewPath, rcSource.Left, rcSource.Top, rcSource.Right, rcSource.Bottom, rcTarget.Left, rcTarget.Top, rcTarget.Width, rcTarget.Height, dOpacity);
		}
		//
		// Summary:
		//     Returns true if the TC background image is missing, else(false) if present.
		private bool IsTCBackgroundImageMissing(bool bTitle, out string sBgPath)
		{
			string sFontName;
			uint uFontSize, uFontColor;
			string sText;
			uint uBgType, uBgColor;
			string sPath;
			int nEffect;
			uint uDuration;
			int nAlign;
			App.mvEngine.GetTextSettings(bTitle ? 1 : 0, out sFontName, out uFontSize, out uFontColor, out sText, out uBgType, out uBgColor, out sPath, out nEffect, out uDuration, out nAlign);
			sBgPath = sPath;
			// Reports a missing file only when the background type is 2 and its path is absent on
			// disk. The path is returned either way so callers can try to relocate it.
			return 2u == uBgType && !File.Exists(sPath);
		}
		//
		// Summary:
		//     Returns true if the watermark image is missing, else (false) if present.
		private bool IsWatermarkImageMissing(out string watermarkPath)
		{
			string sPath = "";
			double dOpacity;
			Rect rcSource, rcTarget;
			App.mvEngine.GetWatermarkInfo(out sPath, out rcSource, out rcTarget, out dOpacity);
			watermarkPath = sPath;
			// An empty path means no watermark is set, and that doesn't count as missing.
			if (sPath != "" && !File.Exists(sPath))
			{
				return true;
			}
			return false;
		}
		//
		// Summary:
		//     Whenever a selected file(s) is removed this method is called.
		private void delStoryBoard_Completed(object sender, System.EventArgs e)
		{
			// Runs when the last delete storyboard finishes. It deletes the snapshotted items,
			// detaches itself from the completed clock, and, when the list is now empty, stops
			// playback, blanks the preview and disables the transport slider.
			ClockGroup clock = sender as ClockGroup;
			RemoveSelectedVisuals();
			clock.Completed -= new EventHandler(delStoryBoard_Completed);
			if (listboxMainVisual.Items.IsEmpty)
			{
				CloseTips();
				StopMV();
				m_MVPreviewState = MV_PREVIEW_STATE.NULL;
				ctrlhostMVPreview.PaintBlackScreen(this);
				EnableMainUIForMake(true);
				sldrMainTransportSlider.IsEnabled = false;
			}
			VisualSource selected = (VisualSource)listboxMainVisual.SelectedItem;
			if (selected != null)
			{
				Toolbox.DragDropListBoxItem item = listboxMainVisual.ItemContainerGenerator.ContainerFromItem(selected) as Toolbox.DragDropListBoxItem;
				if (item != null)
				{
					// Sets ListBox's non-public AnchorItem to the item still selected, by
					// reflection, and then focuses its container. If the property isn't found,
					// only the focus step runs.
					PropertyInfo anchorItem = typeof(ListBox).GetProperty("AnchorItem", BindingFlags.Instance | BindingFlags.NonPublic);
					if (anchorItem != null)
					{
						anchorItem.SetValue(listboxMainVisual, selected, null);
					}
					item.Focus();
				}
			}
			// Resumes thumbnail generation after the deletion.
			App.mvThumbManager.ResumeThumbGenerating();
		}
		//
		// Summary:
		//     Changes the selection when an item in the combobox is selected.
		private void cmbArrange_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			// cmbArrange or the basic theme's cmbBtnMainVisualArrangeBasic, which lists the same items
			ComboBox cmb = (ComboBox)sender;
			if (cmb.SelectedIndex == -1)
			{
				return;
			}
			// Arranging runs only when the thumbnail manager is idle. Otherwise the choice
			// is undone.
			if (App.mvThumbManager.CurState != ThumbManagerState.IDLE)
			{
				cmb.SelectedIndex = -1;
				return;
			}
			PauseMV();
			App.mvThumbManager.PauseThumbGenerating();
			// The item is looked up in cmbArrange with the sender's index. This relies on both
			// comboboxes listing the same items in the same order.
			ComboBoxItem item = (ComboBoxItem)cmbArrange.Items[cmb.SelectedIndex];
			if (item == cmbitemShuffle)
			{
				ShuffleAllVisuals();
			}
			else if (item == cmbitemSortName)
			{
				SortVisual("Name");
			}
			else if (item == cmbitemSortDate)
			{
				SortVisual("Date");
			}
			// Thumbnail generation was paused for the reorder and is resumed here. Clearing the
			// index lets the same entry be picked again.
			App.mvThumbManager.ResumeThumbGenerating();
			cmb.SelectedIndex = -1;
		}
		//
		// Summary:
		//     Shuffles all visuals
		private void ShuffleAllVisuals()
		{
			// Each step swaps position n with a random other position. Move(n, t) followed by
			// moving the shifted neighbour back into n has the effect of a swap: [A,B,C] with n=0
			// and t=2 gives [B,C,A] and then [C,B,A]. Positions already used as a target are
			// skipped as a later n.
			listboxMainVisual.SelectedItems.Clear();
			Random random = new Random();
			ArrayList usedTargets = new ArrayList();
			int nTarget = 0;
			int nCount = _visualSourceList.Count;
			// The guard is needed because with a single item the do-while could only ever draw 0
			// and would never finish.
			if (nCount > 1)
			{
				for (int n = 0; n < nCount; n++)
				{
					if (!usedTargets.Contains(n))
					{
						do
						{
							nTarget = random.Next(0, nCount);
						}
						while (nTarget == n);
						usedTargets.Add(nTarget);
						_visualSourceList.Move(n, nTarget);
						if (nTarget > n)
						{
							_visualSourceList.Move(nTarget - 1, n);
						}
						else
						{
							_visualSourceList.Move(nTarget + 1, n);
						}
					}
				}
			}
		}
		//
		// Summary:
		//     Shuffles selected visuals
		internal void ShuffleSelectedVisuals()
		{
			// Applies the same swap scheme as ShuffleAllVisuals, but only among the selected
			// items' list positions. n and nTarget index the sorted selIndexes, so sorted order
			// keeps nTarget > n in step with nTo > nFrom.
			Random random = new Random();
			ArrayList usedTargets = new ArrayList();
			int nTarget = 0;
			int nCount = listboxMainVisual.SelectedItems.Count;
			ArrayList selIndexes = new ArrayList(nCount);
			for (int n = 0; n < nCount; n++)
			{
				selIndexes.Add(listboxMainVisual.Items.IndexOf(listboxMainVisual.SelectedItems[n]));
			}
			selIndexes.Sort();
			if (nCount > 1)
			{
				for (int n = 0; n < nCount; n++)
				{
					int nFrom = (int)selIndexes[n];
					if (!usedTargets.Contains(n))
					{
						do
						{
							nTarget = random.Next(0, nCount);
						}
						while (nTarget == n);
						usedTargets.Add(nTarget);
						int nTo = (int)selIndexes[nTarget];
						_visualSourceList.Move(nFrom, nTo);
						if (nTarget > n)
						{
							_visualSourceList.Move(nTo - 1, nFrom);
						}
						else
						{
							_visualSourceList.Move(nTo + 1, nFrom);
						}
					}
				}
			}
			// Reselects the same list positions, which now hold the shuffled items. This assumes
			// their containers have been generated.
			listboxMainVisual.SelectedItems.Clear();
			for (int n = 0; n < nCount; n++)
			{
				Toolbox.DragDropListBoxItem item = (Toolbox.DragDropListBoxItem)listboxMainVisual.ItemContainerGenerator.ContainerFromIndex((int)selIndexes[n]);
				item.IsSelected = true;
			}
		}
	}
}
