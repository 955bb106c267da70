using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Toolbox;

namespace telviVel
{
    /// <summary>
    /// Writes the chosen movies of the share list one after another. For each it opens the movie's
    /// project in the engine, points OutputPath at the movie's file and runs the engine's save chain
    /// (MakeMV4Save: analysis, making, writing), following it through evTimerUpdate. Before closing,
    /// the owning MVShare learns through IsSavingSuccessful whether all of them were written, and
    /// the engine's current project is the user's again.
    /// </summary>
    public class MVSavingWin : Dialog
    {
        private int _nCount;
        private int[] _idxArray;
        private int _nCurrent;
        private bool _bBusy;
        private bool _bSuccessful;
        private string _sUserProject;
        private talmedorShareList _shareList;
        private readonly TextBlock _txtStatus;
        private readonly ProgressBar _prgSaving;

        public MVSavingWin()
        {
            _txtStatus = DialogParts.Text("");
            _prgSaving = new ProgressBar { Minimum = 0, Maximum = 1, Height = 18, Width = 420 };
            StackPanel body = new StackPanel();
            body.Children.Add(_txtStatus);
            body.Children.Add(_prgSaving);

            DialogParts.Setup(this, App.mvEngine.MvAppTitle(), body,
                DialogParts.Button(Properties.Resources.MVGeneralBtnCancel, (s, e) => Close()));
            Loaded += MVSavingWin_Loaded;
            Closing += MVSavingWin_Closing;
        }

        /// <summary>
        /// Number of meaningful entries at the start of the index array.
        /// </summary>
        public void SetTalmedorCount(int nCount)
        {
            _nCount = nCount;
        }

        /// <summary>
        /// Indexes into the share list of the movies to write.
        /// </summary>
        public void SetTalmedorIndex(int[] idxArray)
        {
            _idxArray = idxArray;
        }

        private void MVSavingWin_Loaded(object sender, RoutedEventArgs e)
        {
            _shareList = (talmedorShareList)Application.Current.Resources["talmedorShareList"];
            _sUserProject = App.mvEngine.CurrentProject;
            App.mvEngine.evTimerUpdate += mvEngine_evTimerUpdate;
            _bBusy = true;
            _nCurrent = 0;
            SaveCurrent();
        }

        private void SaveCurrent()
        {
            if (_nCurrent >= _nCount)
            {
                Finish(true);
                return;
            }

            talmedorShare talmedor = _shareList[_idxArray[_nCurrent]];
            _txtStatus.Text = string.Format("Saving {0} of {1}: {2}", _nCurrent + 1, _nCount, talmedor.Title);
            _prgSaving.Value = 0;
            Utils.MVLOG("MVSavingWin saving " + talmedor.FullPath);

            if (!App.mvEngine.OpenProject(talmedor.ProjectPath, 1))
            {
                Finish(false);
                return;
            }
            App.mvEngine.OutputPath = talmedor.FullPath;
            App.mvEngine.MakeMV4Save();
        }

        private void mvEngine_evTimerUpdate(ENGINE_STATE nState)
        {
            switch (nState)
            {
                case ENGINE_STATE.ANALYZING_MEDIA_FOR_SAVE:
                case ENGINE_STATE.MAKING_TALMEDOR_FOR_SAVE:
                    _prgSaving.Value = App.mvEngine.MainUIProgress;
                    break;
                case ENGINE_STATE.SAVING_TALMEDOR:
                    // The engine reports the end of writing with this same state, after marking
                    // the preview stopped.
                    if (App.mvEngine.PreviewStopped)
                    {
                        _nCurrent++;
                        SaveCurrent();
                    }
                    else
                    {
                        _prgSaving.Value = App.mvEngine.MainUIProgress;
                    }
                    break;
                case ENGINE_STATE.ERR_MAKE_LIMITED_VISUAL:
                case ENGINE_STATE.ERR_MAKE_INTERNAL_ERROR:
                case ENGINE_STATE.ERR_MAKE_FILE_NOTFOUND:
                case ENGINE_STATE.ERR_MAKE_VO_MISSING:
                case ENGINE_STATE.ERR_MAKE_TC_BGIMG_MISSING:
                case ENGINE_STATE.ERR_MAKE_WATERMARK_IMAGE_MISSING:
                case ENGINE_STATE.ERR_GET_ANALYSE_PROGRESS:
                case ENGINE_STATE.ERR_ANALYSE_MEDIA:
                    Utils.MVLOG("MVSavingWin failed, state=" + nState.ToString("G"));
                    MessageBox.Show(Properties.Resources.MVMainMakingErrInternalErr, Properties.Resources.MVMainMakingErrTitle);
                    Finish(false);
                    break;
            }
        }

        private void Finish(bool bSuccessful)
        {
            _bSuccessful = bSuccessful;
            _bBusy = false;
            Close();
        }

        /// <summary>
        /// Closing while a movie is being written (Cancel or the close box) stops the engine's
        /// current step and counts as a failed save.
        /// </summary>
        private void MVSavingWin_Closing(object sender, CancelEventArgs e)
        {
            if (_bBusy)
            {
                switch (App.mvEngine.EngineCurState)
                {
                    case ENGINE_STATE.ANALYZING_MEDIA_FOR_SAVE: App.mvEngine.CancelAnalyzeMedia(); break;
                    case ENGINE_STATE.MAKING_TALMEDOR_FOR_SAVE: App.mvEngine.CancelMakeMuvee(); break;
                    case ENGINE_STATE.SAVING_TALMEDOR: App.mvEngine.CancelSaveMuvee(); break;
                }
                _bBusy = false;
            }
            App.mvEngine.evTimerUpdate -= mvEngine_evTimerUpdate;
            App.mvEngine.CurrentProject = _sUserProject;

            MVShare share = Owner as MVShare;
            if (share != null)
                share.IsSavingSuccessful = _bSuccessful;
        }
    }
}
