/*
 * A getter-only property exposes a single observable collection of MediaPlanInfoUI items for bound
 * views.
 */
using System.Collections.ObjectModel;
using DorreZo.Listener.PropertyChangeListener;
using DorreZo.Models;
using DorreZo.Utils;

namespace DorreZo.ObserverCollection
{
    public class MediaPlanInfoModel
    {
        public ObservableCollection<MediaPlanInfoUI> MediaInfos { get; } = new ObservableCollection<MediaPlanInfoUI>();
    }
}
