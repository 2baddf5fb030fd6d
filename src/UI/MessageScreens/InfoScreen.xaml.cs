/*
 * Info screen that shows the title, play block and channel of the playing media, built with the
 * shared header and footer. It registers with the player activity so that later media changes
 * refresh the title and play block.
 */
using DorreZo.Listener;
using DorreZo.Models.ResponseData;
using DorreZo.Utils;
using DorreZo.UI.Player;
using System.Windows.Controls;

namespace DorreZo.UI.MessageScreens
{
    /// <summary>
    /// Interaction logic for InfoScreen.xaml
    /// </summary>
    public partial class InfoScreen : UserControl, ICurrentMediaPlay
    {
        public InfoScreen()
        {
            InitializeComponent();
            HeaderWrapper.Children.Add(new UI.CommonUI.Header());
            FooterWrapper.Children.Add(new UI.CommonUI.Footer());

            var headerModel = new UI.CommonUI.UIHeader
            {
                ScreenName = "Info Screen",
                IsESCIconShow = System.Windows.Visibility.Visible,
                IsHelpIconShow = System.Windows.Visibility.Visible,
                ScreenIconURI = Utility.GetImageFromName("ic_i_selected.png")
            };
            this.DataContext = headerModel;

            // With no current media, the three texts keep their markup defaults.
            if (PlayerApp.Instance.CurrentMediaInfo != null)
            {
                MediaTitle.Text = PlayerApp.Instance.CurrentMediaInfo.MediaTitle;
                PlayBlock.Text = PlayerApp.Instance.CurrentMediaInfo.PlayBlockTitle;
                ChannelName.Text = PlayerApp.Instance.PlayerChannel;
            }

            if (PlayerActivity.Instance != null)
            {
                PlayerActivity.Instance.SubscribeICurrentMediaPlay(this);
            }
        }

        /// <summary>
        /// The player activity calls this on each change. The channel name is not touched here, so
        /// it stays as it was when the screen was built.
        /// </summary>
        public void OnMediaChange(MediaInfo mediaInfo)
        {
            if (mediaInfo == null) return;
            MediaTitle.Text = mediaInfo.MediaTitle;
            PlayBlock.Text = mediaInfo.PlayBlockTitle;
        }
    }
}
