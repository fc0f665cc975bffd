/*
 * Exposes the synchronization window to a COM caller through IGTCSyncUI. Initialize must run
 * first, because it creates the window and makes the host window its owner. ShowWindow, Update and
 * Close all act on that one window and do nothing while it is null. Initialize, ShowWindow and
 * Update swallow every exception, so a failed Initialize leaves every later call without effect.
 */
using AdvanceSyncALDENORLib21;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Diagnostics.Contracts;
using System.Windows.Threading;
using System.Windows.Interop;

namespace AdvanceSyncGTCUI21
{
    // GTCUI Manager Class that implements the IGTCSyncUI interface that is a bridge between the UI component and the Library
    // This will allow us to set what to do when we receive a function call from the library
    [GuidAttribute("A914631E-F459-4B85-B1FB-CA23C401161B"), ComVisibleAttribute(true)]
    public class ALDENORSyncUI : IGTCSyncUI
    {
        /// <summary>
        /// IsVersionCompatible accepts only a caller version equal to this value.
        /// </summary>
        private int _CurrentVersion = 1;

        private ALDENORSyncWindow _SyncWindow;

        #region Methods

        #region IGTCUI methods implementation

        public void IsVersionCompatible(int nVersion, out int nIsCompatible)
        {
            
            // Reports 1 for an exact match and 0 otherwise. Example: a caller passing 2 gets 0.
            nIsCompatible = (nVersion == _CurrentVersion) ? 1 : 0; 
        }

        

        // Initialize our ALDENORSyncWindow
        public void Initialize(IntPtr parentHwnd, IGRTCSyncALDENORManager ALDENORSyncManager)
        {
            try
            {
                _SyncWindow = new ALDENORSyncWindow(ALDENORSyncManager);
                // Setting Owner to the host handle keeps this window tied to the host's window, so
                // it stays above the host and closes with it.
                var windowInteropHelper = new WindowInteropHelper(_SyncWindow)
                {
                    Owner = parentHwnd
                };
            }
            catch (Exception ex)
            {
                //reserved
            }
        }

        // Open the window or close it, depending on what we received from the library
        public void ShowWindow(bool bShowWindow)
        {
            try
            {
                if (_SyncWindow != null)
                {
                    // Check if we can execute the Visibility change in this thread
                    if (_SyncWindow.Dispatcher.CheckAccess())
                    {
                        _SyncWindow.Visibility = bShowWindow ? Visibility.Visible : Visibility.Collapsed;
                    }
                    // Otherwise, launch it in the right thread
                    else
                    {
                        // Invoke blocks until the window's thread has applied the change, so the
                        // visibility is already updated when ShowWindow returns.
                        _SyncWindow.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate
                        {
                            _SyncWindow.Visibility = bShowWindow ? Visibility.Visible : Visibility.Collapsed;
                        }));
                    }
                }
            }
            catch (Exception ex)
            {
                //reserved
            }
        }

        // Update function
        public void Update()
        {
            try
            {
                if (_SyncWindow != null)
                {
                    // Run the update on the window's thread when called from another thread
                    if (_SyncWindow.Dispatcher.CheckAccess())
                    {
                        _SyncWindow.Update();
                    }
                    else
                    {
                        _SyncWindow.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate
                        {
                            _SyncWindow.Update();
                        }));
                    }

                }
            }
            catch (Exception ex)
            {
               //reserved
            }

        }

        // Close function
        public void Close()
        {
            if (_SyncWindow != null)
            {
                // Close is not wrapped in try and is not dispatched, so it must be called on the
                // window's thread, and any exception reaches the caller.
                _SyncWindow.Close();
            }
        }
        #endregion


        #endregion


    }
}
