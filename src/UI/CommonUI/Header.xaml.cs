/*
 * Shows the date and a clock split into hour-minute and second fields, and turns taps on header
 * images into actions on AppRootContainer. A one-second DispatcherTimer refreshes the two clock
 * fields, while the date is written only in the constructor. StopClock stops the timer and drops
 * it, so later calls do nothing.
 */
using DorreZo.Listener;
using DorreZo.Utils;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace DorreZo.UI.CommonUI
{
    /// <summary>
    /// Interaction logic for Header.xaml
    /// </summary>
    public partial class Header : UserControl
    {
        /// <summary>
        /// A DispatcherTimer raises Tick on the UI dispatcher, so UpdateClock can set the text
        /// fields directly.
        /// </summary>
        private DispatcherTimer ClockTimer = new DispatcherTimer();
        public Header()
        {
            InitializeComponent();

            Date.Text = string.Format("{0:dd.MM.yyyy}", DateTime.Now);
            HHMM.Text = string.Format("{0:HH.mm}", DateTime.Now);
            SS.Text = string.Format("{0:ss}", DateTime.Now);

            // - add timer
            ClockTimer.Tick += new EventHandler(UpdateClock);
            ClockTimer.Interval = new TimeSpan(0, 0, 1);
            ClockTimer.Start();
        }

        private void UpdateClock(object sender, object e)
        {
            SS.Text = string.Format("{0:ss}", DateTime.Now);

            // The hour and minute are rewritten on any tick where they differ from the clock, so
            // a late or skipped tick at second 00 does not leave a stale minute.
            if(HHMM.Text != string.Format("{0:HH.mm}", DateTime.Now))
            {
                HHMM.Text = string.Format("{0:HH.mm}", DateTime.Now);
            }
        }

        /// <summary>
        /// The signature fits CancelEventHandler, so this can be attached to a window closing
        /// event.
        /// </summary>
        public void StopClock(object sender, CancelEventArgs e)
        {
            if (ClockTimer != null)
            {
                ClockTimer.Stop();
                ClockTimer = null;
            }
        }

        private void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            // The tapped Image's Tag picks the action; an empty tag does nothing.
            string tag = Convert.ToString((sender as Image).Tag);
            if (string.IsNullOrEmpty(tag))
                return;


            switch (tag)
            {
                case "H":
                    
                    // H and Esc taps go through the keyboard path, so they act like pressing those
                    // keys.
                    AppRootContainer.Instance.KeyboardKeyReceived(Key.H);
                    break;

                case "Esc":
                    AppRootContainer.Instance.KeyboardKeyReceived(Key.Escape);
                    break;
                case "Quit":
                    // Quit toggles: if the quit popup is already showing, the tap acts as Escape
                    // and closes it; otherwise the quit screen opens.
                    if (AppRootContainer.Instance.PopupControl != null && (AppRootContainer.Instance.PopupControl as QuitApp) != null)
                    {
                        AppRootContainer.Instance.KeyboardKeyReceived(Key.Escape);
                    }
                    else
                        AppRootContainer.Instance.DisplayQuitAppScreen();
                    break;
            }
        }
    }
}
