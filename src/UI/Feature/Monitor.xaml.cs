/*
 * Builds a monitor-picker screen and applies the chosen monitor to the app window. The constructor
 * sets a header as data context and calls DisplayMonitor, which adds one clickable tile for every
 * screen slot except the current one, plus an "ALL" tile, into a left and a right stack panel.
 * Each tile's Tag carries a 1-based screen number, or 10 for all screens. A click passes that Tag
 * to SetMonitor, which works out bounds, stores them in PlayerApp.Instance.SelectedMonitor and
 * resizes the player window. SetMonitor(-1) and any out-of-range id lead to an Escape key being
 * sent to the root container instead.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using WinForm = System.Windows.Forms;
using DorreZo.Models;
using DorreZo.UI.CommonUI;
using DorreZo.UI.Player;
using DorreZo.Utils;
using DorreZo.Player.Manager;

namespace DorreZo.UI.Feature
{
    public partial class Monitor : UserControl
    {
        /// <summary>
        /// 1-based number of the current screen, which DisplayMonitor leaves out of the tile list;
        /// 0 means none is known yet.
        /// </summary>
        private int _selectedMonitorID;
        public Monitor()
        {
            InitializeComponent();
            // The header shows the Escape and Help icons, so OnESC can be reached from here.
            var uIHeader = new UIHeader
            {
                ScreenName = "Monitor selection",
                IsESCIconShow = Visibility.Visible,
                IsHelpIconShow = Visibility.Visible,
                ScreenIconURI = Utility.GetImageFromName("ic_m_selected.png")
            };
            DataContext = uIHeader;
            // The tiles are built once, at construction, from the screen list at that moment.
            DisplayMonitor();
        }
        /// <summary>
        /// Fills leftMonitorsStackPanel and rightMonitorsStackPanel with tiles, skipping the
        /// current screen, or shows a message when there is only one screen. Slots run from 1 to
        /// monitorCount, and the last slot is the "ALL" tile.
        /// </summary>
        private void DisplayMonitor()
        {
            // With a single screen nothing can be picked, so no tiles are built and only the
            // message text is set.
            if (WinForm.Screen.AllScreens.Length == 1)
            {
                monitorSelectionText.Text = "No monitor available for selection.";
            }
            else
            {
                // Reuses the id saved by an earlier SetMonitor; without one it starts from 0 and
                // falls back to the primary screen below.
                _selectedMonitorID = PlayerApp.Instance.SelectedMonitor != null ? PlayerApp.Instance.SelectedMonitor.SelectedMonitorID : 0;
                if (_selectedMonitorID == 0)
                {
                    for (int i = 0; i <= WinForm.Screen.AllScreens.Length; i++)
                    {
                        // The primary screen has its top-left corner at (0,0) in virtual screen
                        // coordinates, so its 1-based position becomes the current screen.
                        if (WinForm.Screen.AllScreens[i].Bounds.X == 0 && WinForm.Screen.AllScreens[i].Bounds.Y == 0)
                        {
                            _selectedMonitorID = i + 1;
                            break;
                        }
                    }
                }
                // Slot count is the screen count plus one for "ALL", capped at 7. For example, 3
                // screens give slots 1–3 and "ALL" at 4. 9 screens give slots 1–6 and "ALL" at 7.
                int monitorCount = WinForm.Screen.AllScreens.Length <= 6 ? WinForm.Screen.AllScreens.Length + 1 : 7;
                int displayNo = 1;
                do
                {
                    // The slot of the current screen gets no tile, so the user only sees other
                    // choices.
                    if (_selectedMonitorID != displayNo)
                    {
                        StackPanel stackPanel = new StackPanel
                        {
                            Margin = new Thickness(0, 100, 0, 0),
                            Orientation = System.Windows.Controls.Orientation.Horizontal,
                        };
                        // Every tile shares one handler; the Tag set below tells OnSelectMonitor
                        // which tile was clicked.
                        stackPanel.MouseUp += OnSelectMonitor;
                        BitmapImage bitmap;
                        // The last slot becomes "ALL" with Tag 10, the id that SetMonitor treats
                        // as spanning all screens, so it is not the slot number.
                        if (displayNo == monitorCount || displayNo == 7)
                        {
                            stackPanel.Tag = 10;
                            bitmap = Utility.GetImageFromName("ic_a.png");
                            stackPanel.Children.Add(new Image { Margin = new Thickness(0, 0, 20, 0), Height = 90, HorizontalAlignment = System.Windows.HorizontalAlignment.Left, VerticalAlignment = System.Windows.VerticalAlignment.Center, Source = bitmap });
                            stackPanel.Children.Add(new TextBlock { Text = "ALL", HorizontalAlignment = System.Windows.HorizontalAlignment.Left, VerticalAlignment = System.Windows.VerticalAlignment.Center, Style = (Style)this.FindResource("BaseText48") });
                        }
                        else
                        {
                            stackPanel.Tag = displayNo;
                            // Numbered slots load an icon by number, such as "ic_2.png" for slot
                            // 2, and carry that number as their Tag.
                            bitmap = Utility.GetImageFromName("ic_" + displayNo.ToString() + ".png");
                            stackPanel.Children.Add(new Image { Margin = new Thickness(0, 0, 20, 0), Height = 90, HorizontalAlignment = System.Windows.HorizontalAlignment.Left, VerticalAlignment = System.Windows.VerticalAlignment.Center, Source = bitmap });
                        }
                        // Parity flips around the current screen so that tiles alternate sides.
                        // With 3 screens and screen 2 current: slot 1 (odd, before 2) goes left,
                        // slot 3 (odd, after 2) goes right, and "ALL" at slot 4 (even, after 2)
                        // goes left.
                        if (displayNo < _selectedMonitorID)
                        {
                            if (displayNo % 2 == 0)
                            {
                                rightMonitorsStackPanel.Children.Add(stackPanel);
                            }
                            else
                            {
                                leftMonitorsStackPanel.Children.Add(stackPanel);
                            }
                        }
                        else
                        {
                            if (displayNo % 2 == 1)
                            {
                                rightMonitorsStackPanel.Children.Add(stackPanel);
                            }
                            else
                            {
                                leftMonitorsStackPanel.Children.Add(stackPanel);
                            }
                        }
                    }
                    displayNo += 1;
                }
                while (displayNo <= monitorCount);
            }
        }
        /// <summary>
        /// Tag is boxed as object, so Convert.ToInt32 turns it back into the slot number or 10.
        /// </summary>
        private void OnSelectMonitor(object sender, MouseButtonEventArgs e)
        {
            int selectedMonitorID = Convert.ToInt32(((StackPanel)sender).Tag);
            SetMonitor(selectedMonitorID);
        }
        /// <summary>
        /// Escape passes -1, which SetMonitor handles as "keep the default monitor".
        /// </summary>
        private void OnESC(object sender, MouseButtonEventArgs e)
        {
            SetMonitor(-1);
        }
        /// <summary>
        /// Accepts -1, 1 to the screen count, or 10 for all screens. Picking the current screen
        /// again, -1, a single-screen setup or any other value only sends Escape to the root
        /// container. A valid new id stores the bounds and resizes the player window.
        /// </summary>
        public void SetMonitor(int selectedMonitorID)
        {
            // Choosing the screen already in use changes nothing, so the screen is just closed.
            if (PlayerApp.Instance.SelectedMonitor != null && PlayerApp.Instance.SelectedMonitor.SelectedMonitorID == selectedMonitorID)
            {
                AppRootContainer.Instance.KeyboardKeyReceived(Key.Escape);
                return;
            }
            if (selectedMonitorID == -1 || WinForm.Screen.AllScreens.Length == 1)
            {
                //To Play Media On Default Monitor
                AppRootContainer.Instance.KeyboardKeyReceived(Key.Escape);
            }
            else if (selectedMonitorID > 0 && (selectedMonitorID <= WinForm.Screen.AllScreens.Length || selectedMonitorID == 10))
            {
                int X = 0;
                int Y = 0;
                int W = 0;
                int H = 0;
                WinForm.Screen currentScreen = null;
                // Scans the screen list once. For a single screen it copies that screen's bounds
                // and stops. For 10 it adds up every width and keeps the tallest height.
                for (int id = 0; id < WinForm.Screen.AllScreens.Length; id++)
                {
                    if (selectedMonitorID == 10)
                    {
                        currentScreen = WinForm.Screen.AllScreens[id];
                        // For "ALL" the X and Y values stay 0. Example: screens of 1920x1080 and
                        // 1280x1024 give W = 3200 and H = 1080.
                        W += currentScreen.Bounds.Width;
                        if (H < currentScreen.Bounds.Height)
                        {
                            H = currentScreen.Bounds.Height;
                        }
                    }
                    else
                    {
                        // The id is 1-based, so id 2 matches AllScreens[1].
                        if (id == selectedMonitorID - 1)
                        {
                            currentScreen = WinForm.Screen.AllScreens[id];
                            X = currentScreen.Bounds.X;
                            Y = currentScreen.Bounds.Y;
                            W = currentScreen.Bounds.Width;
                            H = currentScreen.Bounds.Height;
                            break;
                        }
                    }
                }
                // The choice is saved before the window changes, so DisplayMonitor and SetMonitor
                // see it the next time they run.
                PlayerApp.Instance.SelectedMonitor = new SelectedMonitor
                {
                    SelectedMonitorID = selectedMonitorID,
                    X = X,
                    Y = Y,
                    W = W,
                    H = H
                };
                // Title bar, popups, widgets and player widgets are cleared before the resize, so
                // nothing is left laid out for the old window size.
                TitleBar.Instance.HideTitleBar();
                PopUpWindow.BasePopUp.Instance.Dismiss(true);
                SolveTraWidgetManager.Instance.DismissAllSolveTraWidgetPlaying(true);
                PlayerActivity.Instance?.ClearWidgets();
                AppRootContainer.Instance.IsBeingResized = false;
                PlayerActivity.Instance?.UpdateAppWindowSize(new System.Drawing.Size(W, H), X, Y, true);
                // A single screen gets a borderless, maximized, fixed window. For "ALL" the window
                // keeps the spanning size set by UpdateAppWindowSize, because maximizing would
                // shrink it to one screen.
                if (selectedMonitorID != 10)
                {
                    AppRootContainer.Instance.WindowState = WindowState.Maximized;
                    AppRootContainer.Instance.WindowStyle = WindowStyle.None;
                    AppRootContainer.Instance.ResizeMode = ResizeMode.NoResize;
                }
            }
            else
            {
                // Ids of 0, below -1, or above the screen count other than 10 end here, just like
                // Escape.
                AppRootContainer.Instance.KeyboardKeyReceived(Key.Escape);
            }
        }
    }
}
