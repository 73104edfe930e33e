/*
 * Checks in the background whether a newer client package can be downloaded and, if Global.I says
 * an update should be offered, shows a yes/no dialog once the desktop activity is in front.
 * AcquireInfo is throttled by the shared _lastInfoAcquisition timestamp, which the static
 * constructor and Initialize reset so the next call goes through. A thread-pool item derives a
 * service URL from the configured client URL, sends a ClientUpdate request, reads the JSON reply
 * into ApkInfo and passes its versionName to Global.I before deciding on the dialog.
 */
using  Android.Runtime;
using  Newtonsoft.Json;
using  System;
using  System.IO;
using  System.Threading;
using  BradeLin.SolvoTia.RegisterMessages;
using  WelviRex.Center.Enums;
using  WelviRex.Xchg;
using  NorviVik;
using  EvbeBexServerCenter;
using  SolvoTia;

namespace BradeLin.Common
{   public static class ClientUpdateInfo
    {   static  ClientUpdateInfo ()
        {   _lastInfoAcquisition = DateTime.MinValue;
        }

        /// <summary>
        /// Each read builds a different value from the current tick count, so no two requests carry
        /// the same query string.
        /// </summary>
        private static  string  NoCache
        {   get
            {   return "randomseed="  +  DateTime.Now.Ticks.ToString ();
            }
        }

        public static   void    Initialize ()
        {   _lastInfoAcquisition = DateTime.MinValue;
        }

        public static   void    AcquireInfo ()
        {   if  ( Global.I == null )
            {   return;
            }
            // At most one check runs per four hours; the timestamp is set before the work is
            // queued, so a failed or abandoned check also waits the full interval.
            if  ( (DateTime.Now - _lastInfoAcquisition).TotalHours < 4 )
            {   return;
            }
            _lastInfoAcquisition = DateTime.Now;
            ThreadPool.QueueUserWorkItem ( o =>
            {   string  url = Global.I?.Service?.ClientURL;
                if  ( string.IsNullOrWhiteSpace ( url ) )
                {   url = "http://updates.dispatch-center.example:8000/BradeLinCenter";
                }
                else
                {   int     u = url.LastIndexOf ( "/EvbeBexHdGetClient" , StringComparison.OrdinalIgnoreCase );
                    if  ( u < 0 )
                    {   u = url.LastIndexOf ( "/Client" , StringComparison.OrdinalIgnoreCase );
                    }
                    // If neither segment is found (u is -1) or it starts the string, the worker
                    // gives up; otherwise everything from the segment on is dropped, so a URL
                    // ending in /base/Client ends in /base before the common endpoint name is
                    // appended.
                    if  ( u > 0  &&  url [ u - 1 ] != '/' )
                    {   url = url.Substring ( 0 , u );
                    }
                    else
                    {   return;
                    }
                }
                url += "/EvbeBexHdCommon";
                try
                {   Request     request = new Request ( WelviRex.Center.Enums.Commands.ClientUpdate.ToString () , NorviVik.Platform.AppPackageName + "&" + NoCache , url );
                    request.Invoke ( );

                    using   ( Stream    webResponseStream = request.GetResult () )
                    using   ( StreamReader  streamReader = new StreamReader ( webResponseStream ) )
                    using   ( JsonReader    textReader = new JsonTextReader ( streamReader ) )
                    {   ApkInfo     apkInfo = (new JsonSerializer ()).Deserialize<ApkInfo> ( textReader );
                        if  ( Global.I != null )
                        {   Global.I.SetClientDownloadableVersion ( apkInfo?.versionName );
                            // The dialog waits, polling once a second, until the desktop activity
                            // is current, and is skipped if exit is requested or an update is
                            // already running.
                            if  ( Global.I.ClientUpdateAvailable  &&  Global.I.ClientRecommendedUpdateAvailable  &&  Global.I.NeedOfferClientUpdate () )
                            {   while   ( Global.I != null  &&  ! ( Global.I.CurrentActivity is ActivityDesktop ) )
                                {   Thread.Sleep ( 1000 );
                                    if  ( Global.I.ExitRequested )
                                    {   return;
                                    }
                                }
                                if  ( Global.I == null )
                                {   return;
                                }
                                if  ( Global.I.UpdateInProgress )
                                {   return;
                                }
                                // Accepting asks Global.I to acquire the update; declining stores
                                // the last client update check time.
                                UI.UIDialogYesNo.Show   ( MessageBuilder.ActivityLoginDlgOfferClientUpdateString ( Global.I.ClientDownloadableVersion )
                                                        , ( s , a ) =>  {   Global.I?.AcquireClientUpdate ();
                                                                        }
                                                        , ( s , a ) =>  {   Global.I?.SetLastClientUpdateCheckTime ();
                                                                        }
                                                        );
                            }
                        }
                    }
                }
                catch
                {
                }
            } );
        }

        private class   ApkInfo
        {   public  string          versionName { get; set; }
        }

        private static  DateTime    _lastInfoAcquisition;
    }
}
