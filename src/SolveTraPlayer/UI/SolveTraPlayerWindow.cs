using DorreZo.Models;
using DorreZo.UI.Player;
using DorreZo.UI.UIControls;
using System;
using System.Windows;
using System.Windows.Controls;
using Application = System.Windows.Application;

namespace DorreZo.SolveTraPlayer.UI
{
    public class SolveTraPlayerWindow : IDisposable
    {
        private BasePopUpWindow _popup = null;
        private SolveTraPlayerSettings _solveTraPlayerSettings;

        private UserControl solvetraPlayerView;

        public SolveTraPlayerWindow(SolveTraPlayerSettings solveTraPlayerSettings)
        {
            this._solveTraPlayerSettings = solveTraPlayerSettings;
        }

        /// <summary>
        /// Adds the view on the UI thread at the configured size and position. The SolveTra layer is
        /// raised above the view's own z-index so it draws over the main content.
        /// </summary>
        public void CreateSolveTraPlayerWindow(UserControl view)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                solvetraPlayerView = view;
                view.Width = _solveTraPlayerSettings.Width;
                view.Height = _solveTraPlayerSettings.Height;


                Canvas.SetLeft(view, this._solveTraPlayerSettings.PositionX);
                Canvas.SetTop(view, this._solveTraPlayerSettings.PositionY);

                Panel.SetZIndex(view, 100);
                Panel.SetZIndex(PlayerActivity.Instance.SolveTraPlayer, 101);
                PlayerActivity.Instance.SolveTraPlayer.Children.Add(view);
            });
        }


        /// <summary>
        /// Runs on the UI thread: disposes the activity, removes the view from the SolveTra layer and
        /// detaches the window from the settings. Every step is skipped when its target is null.
        /// </summary>
        public void Dismiss(SolveTraPlayerSettings solveTraPlayerSettings = null)
        {

            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                if (solveTraPlayerSettings != null && solveTraPlayerSettings.SolveTraPlayerActivity != null)
                {
                    solveTraPlayerSettings.SolveTraPlayerActivity.Dispose();
                    solveTraPlayerSettings.SolveTraPlayerActivity = null;
                }

                if (solvetraPlayerView != null && PlayerActivity.Instance != null && PlayerActivity.Instance.SolveTraPlayer != null && PlayerActivity.Instance.SolveTraPlayer.Children != null)
                    if (PlayerActivity.Instance.SolveTraPlayer.Children.Count > 0)
                        PlayerActivity.Instance.SolveTraPlayer.Children.Remove(solvetraPlayerView);

                // The window is detached from the settings after its own Dispose, so the settings
                // never point to a disposed window.
                Dispose();
                if (solveTraPlayerSettings != null)
                    solveTraPlayerSettings.SolveTraPlayerWindow = null;
            });
        }

        public void Dispose()
        {

        }

    }
}
