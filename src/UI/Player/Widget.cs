using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using CefSharp;
using CefSharp.Wpf;
using DorreZo.Manager;
using DorreZo.Utils;
using DorreZo.Models.ResponseData;

namespace DorreZo.UI.Player
{
    /// <summary>
    /// Widget is responsible for showing all the various types of widget.
    /// </summary>
    public class Widget : IDisposable
    {
        /// <summary>
        /// Holds the designs last rendered for the current play block; null means nothing has been
        /// rendered yet, so the next UpdateDesigns always renders.
        /// </summary>
        private List<ScreenDesign> _screenDesignsByPB = null;
        public List<ScreenDesign> CurrentScreenDesignsByPB
        {
            get => _screenDesignsByPB;
            set => _screenDesignsByPB = value;
        }
        /// <summary>
        /// Lazily created singleton with no locking, so it must only be touched from the UI thread.
        /// </summary>
        private static Widget _instance;
        public static Widget Instance
        {
            get
            {
                if (_instance is null)
                {
                    _instance = new Widget();
                }

                return _instance;
            }
        }

        private ChromiumWebBrowser _widgetWebview;
        private ChromiumWebBrowser _lastWebview;
        private System.Windows.Threading.DispatcherTimer _localWidgetDataDispatcherTimer;
        private EventHandler _localWidgetDataEventHandler;
        private bool _isWidgetReLoaded;

        /// <summary>
        /// Passing isPreviousDesignReset as true forgets the last rendered designs, which forces a
        /// re-render even if the new designs match the old ones.
        /// </summary>
        public void UpdateDesigns(int playBlockId, bool isPreviousDesignReset = false)
        {
            if (isPreviousDesignReset)
            {
                _screenDesignsByPB = null;
            }
            var designs = PlayerApp.Instance.ScreenDesigns;
            // With no designs at all, the widgets are cleared rather than left over from an
            // earlier play block.
            if (designs is null || designs.Count <= 0)
            {
                PlayerActivity.Instance.ClearWidgets();
                return;
            }
            var newDesignsByPB = designs.FindAll(x => x.PlayblockID == playBlockId);
            if (newDesignsByPB is not null && newDesignsByPB.Count > 0)
            {
                // The browser is only rebuilt when the designs differ, so repeated calls for the
                // same play block keep the running widget page and its timer.
                if (HasDesignsChanged(newDesignsByPB))
                {
                    Trace.WriteLine("Going to render widgets ");
                    LogManager.Instance.Log("Going to render widgets ");
                    _screenDesignsByPB = newDesignsByPB;
                    WidgetManager widgetManager = new WidgetManager();
                    var htmlFileName = widgetManager.GetWidgetHtmlFile(newDesignsByPB);
                    RenderWidgets(htmlFileName);
                }
            }
            else
            {
                PlayerActivity.Instance.ClearWidgets();
            }
        }

        /// <summary>
        /// Compares by position, so the same designs in a different order still count as a change.
        /// Only PlayblockID and ContainerID are compared, so other edits to a design with the same
        /// container do not trigger a re-render.
        /// </summary>
        private bool HasDesignsChanged(List<ScreenDesign> designs)
        {
            if (designs is null || _screenDesignsByPB is null) // either url is not loaded before or designs is null
            {
                return true;
            }
            else if (designs.Count != _screenDesignsByPB.Count)// if designs count is different then it is a new design
            {
                return true;
            }
            // Both lists have the same count by this point. For example, with 3 old and 3 new
            // designs, indexes 2, 1 and 0 are compared pairwise.
            for (int i = _screenDesignsByPB.Count - 1; i >= 0; i--)//check if the designs are same or not and at last check all the designs are same or not if not then return true
            {
                if (i > designs.Count - 1) return true; // added prevent index out of range
                if (_screenDesignsByPB[i].PlayblockID != designs[i].PlayblockID || string.Compare(_screenDesignsByPB[i].ContainerID, designs[i].ContainerID) != 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// function will render the other widgets like datetime, etc on UI
        /// </summary>
        private void RenderWidgets(string htmlFileURI)
        {
            try
            {
                _isWidgetReLoaded = false;
                // Stops the data timer and disposes the previous browser before a new one is
                // built, so only one webview and one tick handler are live at a time.
                Dispose();
                // Starts hidden and is made visible only after the page finishes loading, so an
                // empty page never covers the media.
                _widgetWebview = new ChromiumWebBrowser
                {
                    Address = $"{PlayerApp.MEDIA_GARVEVIO_FOLDER_PATH}\\widget_temp.html",
                    Opacity = 1,
                    Visibility = Visibility.Hidden,
                };
                _widgetWebview.FrameLoadEnd += OnBrowserFrameLoadEnd;

                if (PlayerActivity.Instance is not null)
                {
                    // With an empty root container there is nothing to overlay, so the new browser
                    // is dropped and no data handler is set up.
                    if (PlayerActivity.Instance.PlayerRootContainer.Children.Count == 0)
                    {
                        if (_widgetWebview is not null)
                        {
                            _widgetWebview = null;
                        }
                        return;
                    }
                    else if (PlayerActivity.Instance.PlayerRootContainer.Children.Count == 1 && PlayerActivity.Instance.PlayerRootContainer.Children[0] == PlayerActivity.Instance.MediaViewControl)
                    {/*handling for just starting of the player and there is no widget and new one is being added*/
                        PlayerActivity.Instance.PlayerRootContainer.Children.Add(_widgetWebview);
                    }
                    else if (PlayerActivity.Instance.PlayerRootContainer.Children.Count == 2 && PlayerActivity.Instance.PlayerRootContainer.Children[1] == _lastWebview)
                    {/*handling for removing last webview and add new widget */
                        // Insert before removing: the widget must stay at index 1 after the media
                        // view at index 0. Removing first would shift the indexes.
                        PlayerActivity.Instance.PlayerRootContainer.Children.Insert(1, _widgetWebview);//inserting at 1 position else post video will be behind the widget since both are arranged in stackpanel(ui as this)
                        PlayerActivity.Instance.PlayerRootContainer.Children.RemoveAt(2);//here at index 1 we have the new widget then at index 2 is the old widget so remove at index 2
                    }
                }
                _widgetWebview.LoadingStateChanged += (sender, args) =>
                {
                    // Wait for the Page to finish loading
                    if (args.IsLoading == false)
                    {
                        // LoadingStateChanged is raised off the UI thread, so the Visibility
                        // change has to be marshalled to the dispatcher. The sender is used, as
                        // the field may be cleared or replaced by then.
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            ((ChromiumWebBrowser)sender).Visibility = Visibility.Visible;
                        }));
                    }
                };
                // Remembered so that the next render can recognise this browser at index 1 and
                // replace it.
                _lastWebview = _widgetWebview;
                // Polls the page's global LocalWidgetData value. Only non-empty strings other than
                // "undefined" replace the stored value, so a failed or empty read keeps the last
                // good data.
                _localWidgetDataEventHandler = async (e, f) =>
                {
                    try
                    {
                        if (_widgetWebview != null)
                        {
                            await _widgetWebview.EvaluateScriptAsync("LocalWidgetData").ContinueWith(x =>
                            {
                                var response = x.Result;
                                if (response is not null && response.Success)
                                {
                                    var data = response.Result;
                                    if (data is not null && data is string)
                                    {
                                        string localWidgetData = Convert.ToString(data);
                                        if (!string.IsNullOrEmpty(localWidgetData) && !string.Equals(localWidgetData, "undefined", StringComparison.OrdinalIgnoreCase))
                                        {
                                            // Strips script blocks from the widget data before it
                                            // is stored.
                                            PlayerApp.Instance.LocalWidgetData = System.Text.RegularExpressions.Regex.Replace(localWidgetData, @"(<script)(.|\r|\n)+?(\/script>)", "");
                                        }
                                    }
                                }
                            });
                        }
                    }
                    catch(Exception ex)
                    {
                        Trace.WriteLine("Error in setting local widget data" + ex.Message);
                        LogManager.Instance.Log("Error in setting local widget data" + ex.Message);
                    }
                };

            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error in RenderWidgets"+ex.Message);
                LogManager.Instance.Log("Error in RenderWidgets" + ex.Message);
            }
        }

        private void OnBrowserFrameLoadEnd(object sender, FrameLoadEndEventArgs args)
        {
            try
            {
                // Subframes also raise FrameLoadEnd, so setup is limited to the main frame.
                if (args.Frame.IsMain)
                {
                    args.Browser.MainFrame.ExecuteJavaScriptAsync("document.body.style.overflow = 'hidden'");
                    // FrameLoadEnd comes on a browser thread, so the timer is bound to the UI
                    // dispatcher, which pumps its ticks.
                    if (_localWidgetDataDispatcherTimer is null)
                        _localWidgetDataDispatcherTimer = new System.Windows.Threading.DispatcherTimer(System.Windows.Threading.DispatcherPriority.Background, Application.Current.Dispatcher);
                    // This runs on every main-frame load, including the forced reload below. Each
                    // run subscribes the same handler again, so one tick can poll more than once.
                    // Dispose unsubscribes the handler once.
                    _localWidgetDataDispatcherTimer.Tick += _localWidgetDataEventHandler;
                    // Polls every 8 seconds.
                    _localWidgetDataDispatcherTimer.Interval = TimeSpan.FromSeconds(8);
                    _localWidgetDataDispatcherTimer.Start();

                    PlayerConfig playerConfig = FileUtils.Instance.GetPlayerConfig();
                    if (playerConfig is not null && playerConfig.IsCache == false)
                    {
                        // With caching off, the page is reloaded once with the cache bypassed. The
                        // flag stops that reload's own load-end from triggering another reload.
                        if (!_isWidgetReLoaded)
                        {
                            _widgetWebview.Reload(true);
                            _isWidgetReLoaded = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error in OnBrowserFrameLoadEnd" + ex.Message);
                LogManager.Instance.Log("Error in OnBrowserFrameLoadEnd" + ex.Message);
            }
        }
        /// <summary>
        /// Can be called more than once: the timer and the browser are each released only if still
        /// present, and the fields are cleared.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (_localWidgetDataDispatcherTimer is not null)
                {
                    _localWidgetDataDispatcherTimer.Tick -= _localWidgetDataEventHandler;
                    _localWidgetDataDispatcherTimer.Stop();
                    _localWidgetDataDispatcherTimer = null;
                    _localWidgetDataEventHandler = null;
                }
                if (_widgetWebview is not null && _widgetWebview.IsDisposed is false)
                {
                    Trace.WriteLine("Disposing widgets");
                    _widgetWebview.Dispose();
                    _widgetWebview = null;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error in disposing widget " + ex.Message);
                LogManager.Instance.Log("Error in disposing widget " + ex.Message);
            }
        }
    }
}
