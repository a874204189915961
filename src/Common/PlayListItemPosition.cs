/*
 * Holds a duration and a playback position as two TimeSpans for one play list item. Both are plain
 * settable values with no validation or change notification.
 */
using System;

namespace DMCStack.Common
{
    public class PlayListItemPosition
    {
        private TimeSpan _Duration;
        private TimeSpan _Position;
        public TimeSpan Duration
        {
            get
            {
                return _Duration;
            }
            set
            {
                _Duration = value;
            }
        }
        public TimeSpan Position
        {
            get { return _Position; }
            set { _Position = value; }
        }

        public PlayListItemPosition(TimeSpan duration, TimeSpan position)
        {
            _Duration = duration;
            _Position = position;
        }
    }
}
