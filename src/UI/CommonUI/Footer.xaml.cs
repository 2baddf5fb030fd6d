/*
 * Fills the footer once, at construction, with the stored machine location name and address, the
 * machine IP and the last heartbeat time; none of these are refreshed afterwards.
 */
using DorreZo.Manager;
using DorreZo.Models.ResponseData;
using DorreZo.Utils;
using System;
using System.Windows;
using System.Windows.Controls;

namespace DorreZo.UI.CommonUI
{
    /// <summary>
    /// Interaction logic for Footer.xaml
    /// </summary>
    public partial class Footer : UserControl
    {
        public Footer()
        {
            InitializeComponent();
            MachineLocation ml = FileUtils.Instance.GetMachineLocation();
            if( ml != null )
            {
                LocationName.Text = string.IsNullOrEmpty(ml.LocationName) ? "" : ml.LocationName;
                Address.Text = Utility.GetLocationAddress(ml);
            }

            IPAdress.Text = NetworkUtils.MachineIP;
            DateTime dt = MachineLocalPreferenceManager.Instance.LastHeartbeat;
            // A heartbeat in year 2000 or earlier, such as the default DateTime of year 1, leaves
            // LastHB unchanged.
            if (dt.Year > 2000)
                LastHB.Text = string.Format("{0:HH.mm dd.MM.yyyy}", dt);
        }
    }
}
