/*
 * Lets the user place the player window on one quarter of the screen whose bounds start at (0,0).
 * The static fields hold the monitor and quarter in use and are shared by all instances. The
 * constructor loads them from PlayerApp.Instance.SelectedMonitor, and SetQuarter compares each
 * pick against them. Picking the current quarter, zero or below, or Escape sends an Escape key. A
 * new positive quarter has MachineUtils.CalculateQuarterPosition derive the window rectangle, then
 * clears playing content and resizes the window to it.
 */
using DorreZo.Utils;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DorreZo.UI.Player;
using DorreZo.PopUpWindow;
using DorreZo.UI.CommonUI;

namespace DorreZo.UI.Feature
{
    /// <summary>
    /// Interaction logic for Quarter.xaml
    /// </summary>
    public partial class Quarter : UserControl
    {
        /// <summary>
        /// Static, so the values persist across Quarter instances; the constructor overwrites them
        /// only when a monitor is set.
        /// </summary>
        private static Models.SelectedMonitor _selectedMonitor = null;
        private static int _selectedQuarterScreen = 0;
        public Quarter()
        {
            InitializeComponent();
            UIHeader uiHeaderForQuarterScreen = new UIHeader();
            uiHeaderForQuarterScreen.ScreenName = "Quarter Screen";
            uiHeaderForQuarterScreen.IsESCIconShow = Visibility.Visible;
            uiHeaderForQuarterScreen.IsHelpIconShow = Visibility.Visible;
            uiHeaderForQuarterScreen.ScreenIconURI = Utility.GetImageFromName("ic_q_selected.png");
            this.DataContext = uiHeaderForQuarterScreen;
            DisplayQuarterScreens();
        }

        private void DisplayQuarterScreens()
        {
            if(PlayerApp.Instance.SelectedMonitor != null)
            {
                _selectedMonitor = PlayerApp.Instance.SelectedMonitor;
                // This object is PlayerApp's own monitor, so an ID of 10 is reset to 0 there too,
                // and the quarter is taken as 0, making any positive pick count as a change.
                if (_selectedMonitor.SelectedMonitorID == 10)
                {
                    _selectedMonitor.SelectedMonitorID = 0;
                    _selectedQuarterScreen = 0;
                }
                else
                    _selectedQuarterScreen = _selectedMonitor.QuarterPosition;
            }
        }

        private void OnSelectQuarterScreen(object sender, MouseButtonEventArgs e)
        {

            // Each Border's Tag holds its quarter number.
            int selectedQuarterScreen = Convert.ToInt32((sender as Border).Tag);

            SetQuarter(selectedQuarterScreen);

        }


        private void OnESC(object sender, MouseButtonEventArgs e)
        {
            SetQuarter(-1);
        }

        public void SetQuarter(int selectedQuarterScreen)
        {
            // Picking the quarter already in use closes like Escape without resizing. This needs a
            // loaded monitor, and _selectedQuarterScreen is not changed in SetQuarter; only the
            // constructor sets it.
            if (_selectedMonitor != null && _selectedQuarterScreen == selectedQuarterScreen)
            {
                AppRootContainer.Instance.KeyboardKeyReceived(Key.Escape);
                return;
            }

            if (selectedQuarterScreen == -1)
            {
                AppRootContainer.Instance.KeyboardKeyReceived(Key.Escape);
            }
            else
            {
                // Only positive numbers resize; zero or a negative other than -1 also just closes.
                if (selectedQuarterScreen > 0)
                {
                    System.Windows.Forms.Screen currentScreen = null;
                    int left;
                    int top;
                    int width;
                    int height;
                    // The first screen whose bounds begin at (0,0) is used; on Windows that origin
                    // is the primary screen's top-left corner.
                    for (int i = 0; i < System.Windows.Forms.Screen.AllScreens.Length; i++)
                    {
                        if (System.Windows.Forms.Screen.AllScreens[i].Bounds.X == 0 && System.Windows.Forms.Screen.AllScreens[i].Bounds.Y == 0)
                        {
                            currentScreen = System.Windows.Forms.Screen.AllScreens[i];
                            break;
                        }
                    }
                    left = currentScreen.Bounds.X;
                    top = currentScreen.Bounds.Y;
                    width = currentScreen.Bounds.Width;
                    height = currentScreen.Bounds.Height;

                    // The full screen rectangle plus the quarter number goes to
                    // CalculateQuarterPosition, and its result becomes the app's monitor, which
                    // the resize below reads for size and position.
                    _selectedMonitor = new Models.SelectedMonitor()
                    {
                        SelectedMonitorID = 1,
                        X = left,
                        Y = top,
                        W = width,
                        H = height,
                        QuarterPosition = selectedQuarterScreen
                    };

                    PlayerApp.Instance.SelectedMonitor = MachineUtils.CalculateQuarterPosition(_selectedMonitor);

                    // The title bar, popups, SolveTra widgets and player widgets are all cleared
                    // before the window moves.
                    TitleBar.Instance.HideTitleBar();
                    BasePopUp.Instance.Dismiss(true);
                    DorreZo.Player.Manager.SolveTraWidgetManager.Instance.DismissAllSolveTraWidgetPlaying(true);

                    if (PlayerActivity.Instance != null)
                        PlayerActivity.Instance.ClearWidgets();


                    AppRootContainer.Instance.IsBeingResized = false;
                    AppRootContainer.Instance.AppEnteredInFullScreenMode = false;

                    // The window takes the quarter's size and position, then leaves maximized
                    // state and becomes borderless with a resize grip.
                    PlayerActivity.Instance?.UpdateAppWindowSize(new System.Drawing.Size(PlayerApp.Instance.SelectedMonitor.W, PlayerApp.Instance.SelectedMonitor.H),PlayerApp.Instance.SelectedMonitor.X,PlayerApp.Instance.SelectedMonitor.Y,false);
                    AppRootContainer.Instance.WindowState = System.Windows.WindowState.Normal;
                    AppRootContainer.Instance.WindowStyle = System.Windows.WindowStyle.None;
                    AppRootContainer.Instance.ResizeMode = System.Windows.ResizeMode.CanResizeWithGrip;
                }
                else
                {
                    AppRootContainer.Instance.KeyboardKeyReceived(Key.Escape);
                }
            }

        }
    }
}
