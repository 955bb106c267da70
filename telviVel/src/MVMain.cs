/*
 * Runs a server call-in and asks the user how future call-ins should be handled. DoCallinNow
 * starts the call-in through App.mvEngine and polls for the result about once a second on the
 * calling thread. Depending on the response code and on bNotifyNoUpdates, it then shows a response
 * dialog, a "no updates" notice or an error message. GetCallinUserPreference converts the
 * permission dialog's choice into the engine's permission constant.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Net;
using System.Net.NetworkInformation;
using Toolbox;
using System.Threading;
using mvLifeSaver;
using telviVel.Properties;
using System.Windows.Interop;

namespace telviVel
{
    public partial class MVMain : Toolbox.PowerAwareWindow
    {
        public void DoCallinNow(bool bNotifyNoUpdates)
        {
            int iNotifyNoUPdate;
            // The flag is inverted for the engine: asking to be notified of "no updates" passes 0,
            // otherwise 1.
            iNotifyNoUPdate = (bNotifyNoUpdates) ? 0 : 1;
            App.mvEngine.InvokeCallin(iNotifyNoUPdate);
            // The initial 3 is overwritten by the out argument of the next call.
            uint response = 3;
            string info;
            App.mvEngine.GetCallinServerResponse(out response, out info);
            TimeSpan ts;
            DateTime now = DateTime.Now;
            // While the response stays 0, it is polled again every second. Thread.Sleep blocks the
            // calling thread for the whole wait. ts.Seconds is the seconds part of the elapsed
            // time, which under one minute equals the full seconds, so the loop gives up after
            // about 7 seconds with the response still 0.
            while (response == 0)
            {
                Thread.Sleep(1000);
                App.mvEngine.GetCallinServerResponse(out response, out info);
                ts = DateTime.Now - now;
                if (ts.Seconds >= 7)
                {
                    break;
                }
                else
                {
                    Utils.MVLOG("server not ready");
                }
            }

            // Code 2 carries information for the user and opens the response dialog whether or not
            // bNotifyNoUpdates is set.
            if (response == 2)
            {
                Utils.MVLOG(info);
                MVCallinResponse dlg = new MVCallinResponse(info, App.mvEngine.GetCallinPreference());
                dlg.Owner = this;
                try
                {
                    dlg.ShowDialog();
                }
                catch (WebException)
                {
                    if (!NetworkInterface.GetIsNetworkAvailable())
                    {
                        System.Windows.Forms.MessageBox.Show(Properties.Resources.NoInternetConn, Properties.Resources.MVMainMenuItemUpdate);
                    }
                    else
                    {
                        System.Windows.Forms.MessageBox.Show(Properties.Resources.NoServerResponse, Properties.Resources.MVMainMenuItemUpdate);
                    }

                    dlg.Close();
                }
                catch (Exception)
                {
                    if (bNotifyNoUpdates)
                    {
                        System.Windows.Forms.MessageBox.Show(Properties.Resources.NoServerResponse, Properties.Resources.MVMainMenuItemUpdate);
                    }
                    dlg.Close();
                }

                // Runs after a successful dialog and after either catch, since neither rethrows,
                // so the dialog's NotifyChoice is stored in every case.
                App.mvEngine.SetCallinPreference(dlg.NotifyChoice);
            }
            else if (bNotifyNoUpdates)
            {
                if (response == 1)
                {
                    Utils.MVLOG("server says: nothing to inform");
                    System.Windows.Forms.MessageBox.Show(Properties.Resources.MVMainNoUpdates, Properties.Resources.MVMainMenuItemUpdate);
                }
                else if (response == 3)
                {
                    if (!NetworkInterface.GetIsNetworkAvailable())
                    {
                        System.Windows.Forms.MessageBox.Show(Properties.Resources.NoInternetConn, Properties.Resources.MVMainMenuItemUpdate);
                    }
                    else
                    {
                        System.Windows.Forms.MessageBox.Show(Properties.Resources.NoServerResponse, Properties.Resources.MVMainMenuItemUpdate);
                    }

                    Utils.MVLOG("server unable to return a valid response");
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show(Properties.Resources.NoServerResponse, Properties.Resources.MVMainMenuItemUpdate);
                    Utils.MVLOG("server taking more than 10 sec to respond, can't wait anymore");
                }
            }
        }

        /// <summary>
        /// Shows the permission dialog modally and maps its choice. Only disable and automatic are
        /// matched explicitly, so any other choice returns the manual permission.
        /// </summary>
        private UInt32 GetCallinUserPreference()
        {
            MVCallinPermissionDlg dlg = new MVCallinPermissionDlg();
            dlg.Owner = this;
            dlg.ShowDialog();
            if (dlg.NotifyChoice == MVCallinPermissionDlg.CallinPermission.PERMISSION_DISABLE)
            {
                return (uint)mvLifeSaver.CONST.MVCALLIN_PERMISSION.MVCALLIN_PERMISSION_DISABLE;

            }
            else if (dlg.NotifyChoice == MVCallinPermissionDlg.CallinPermission.PERMISSION_ENABLE_AUTO)
            {
                return (uint)mvLifeSaver.CONST.MVCALLIN_PERMISSION.MVCALLIN_PERMISSION_ENABLE_AUTO;
            }
            else
            {
                return (uint)mvLifeSaver.CONST.MVCALLIN_PERMISSION.MVCALLIN_PERMISSION_ENABLE_MANUAL;
            }
        }
    }

}
