/*
 * Wraps a LibraryContainer as one bindable play list entry. Display state (index, colors, font
 * weight, status text) raises PropertyChanged when it is set through its properties. Validity,
 * title, tag and non-photo duration are read from the container on every access rather than
 * stored. AllSupportedResolutions walks the container's ResourceItems in order, turning each one
 * into a Resolution through CreateResolution until an item cannot be built.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Media;
using DMCStack.Formats;
using DMCStack.Utils;
using Size=System.Drawing.Size;
using System.Windows;

namespace DMCStack.Common
{
    public class PlayListItem : INotifyPropertyChanged
    {
        public enum ErrorType
        {
            None,
            ServerNotFound,
            FormatNotSupported
        }

        private LibraryContainer libraryContainer;
        /// <summary>
        /// Duration and position both start at TimeSpan.MinValue until a caller assigns a position.
        /// Setting CurrentPosition raises no change notification.
        /// </summary>
        private PlayListItemPosition currentPosition = new PlayListItemPosition(TimeSpan.MinValue, TimeSpan.MinValue);
        private Color _errorFileColor = (Color)ColorConverter.ConvertFromString("#FF042271");
        private Color _mouseOverColor = Colors.White;
        private FontWeight _playItemFontWeight = FontWeights.Normal;
        private int _listIndex;
        private string _itemStatus = String.Empty;
        /// <summary>
        /// Formatted once at construction from the slide show timeout in seconds; for example, 90
        /// gives "0:01:30". Later changes to the setting do not reach this field unless
        /// PlayPhoToTimer is set.
        /// </summary>
        private string _playPhoToTimer = TimeSpan.FromSeconds(UserSettings.Instance.SlideShowTimeout).ToString("h\\:mm\\:ss");
        private ErrorType _errorType;
 
        
        
        public bool ServerAvailable { get; set; }
        public bool IsValid
        {
            get { return libraryContainer.IsValid; }
        }


        public LibraryContainer LibraryContainer
        {
            get { return libraryContainer; }

        }

        public int ListIndex
        {
            get
            {
                return _listIndex;
            }
            set
            {
                _listIndex = value;
                OnPropertyChanged("ListIndex");
            }
        }

        public PlayListItemPosition CurrentPosition
        {
            get { return currentPosition; }
            set { currentPosition = value; }
        }

        public Color ErrorFileColor
        {
            get
            {
                return _errorFileColor;
            }

            set
            {
                _errorFileColor = value;
                OnPropertyChanged("ErrorFileColor");
            }
        }

        public Color MouseOverColor
        {
            get
            {
                return _mouseOverColor;
            }

            set
            {
                _mouseOverColor = value;
                OnPropertyChanged("MouseOverColor");
            }
        }

        public FontWeight PlayItemFontWeight
        {
            get
            {
                return _playItemFontWeight;
            }

            set
            {
                _playItemFontWeight = value;
                OnPropertyChanged("PlayItemFontWeight");
            }
        }

        public string ItemStatus
        {
            get
            {
                return _itemStatus;
            }

            set
            {
                _itemStatus = value;
                OnPropertyChanged("ItemStatus");
            }
        }

        /// <summary>
        /// Photo items show the stored timer text, and any other item shows the container's
        /// Duration string, so the setter only changes what photo items display.
        /// </summary>
        public string PlayPhoToTimer
        {
            get
            {
                if (LibraryContainer.IsPhotoItem)
                    return _playPhoToTimer;
                else
                    return (libraryContainer.Duration);
            }

            set
            {
                _playPhoToTimer = value;
                OnPropertyChanged("PlayPhoToTimer");
            }
        }

        public ErrorType ItemErrorType
        {
            get
            {
                return _errorType;
            }

            // Unlike the display properties, setting the error type raises no PropertyChanged.
            set
            {
                _errorType = value;
            }
        }
        public PlayListItem(LibraryContainer libraryContainer, int listIndex)
        {
            this.libraryContainer = libraryContainer;
            // Assigned through the property, so OnPropertyChanged runs, but no handler can be
            // attached yet during construction and nothing is raised.
            ListIndex = listIndex;
        }



         
        private void FinishLoad()
        {
            if (libraryContainer != null)
                libraryContainer.FinishLoad();
        }
        /// <summary>
        /// Starts at index 0 and stops at the first index for which CreateResolution returns null.
        /// For example, if item 1 of 3 has an empty URL, only item 0 is returned.
        /// </summary>
        public List<Resolution> AllSupportedResolutions()
        {
            List<Resolution> resolutions = new List<Resolution>();
            
            int index = 0;
            while (true)
            {
                Resolution resolution = CreateResolution(index);
                if (resolution == null)
                    break;

                resolutions.Add(resolution);
                index++;
            }

            return resolutions;
        }

        /// <summary>
        /// Returns null when the index is past the last resource item, when the URL is empty, or
        /// when the Uri constructor rejects it. The outer catch also turns any other exception into
        /// null.
        /// </summary>
        private Resolution CreateResolution(int index)
        {
            try
            {
                if (LibraryContainer.ResourceItems.Count <= index)
                    return null;

                string protocol = LibraryContainer.ResourceItems[index].ProtocolInfo;
                string url = LibraryContainer.ResourceItems[index].Url;

                Resolution res = new Resolution();
                try
                {
                    if (String.IsNullOrEmpty(url))
                    {
                        return null;
                    }
                    res.Url = new Uri(url);
                }
                catch
                {
                    return null;
                }

                string resolution = LibraryContainer.ResourceItems[index].Resolution;
                // A value with exactly two parts, such as "1920x1080", sets Size to 1920 by 1080.
                // A non-numeric part rejects the whole item, while any other part count leaves
                // Size at its default.
                if (!String.IsNullOrEmpty(resolution))
                {
                    string[] resPartsString = resolution.Split('x');
                    if (resPartsString.Length == 2)
                    {
                        try
                        {
                            res.Size = new Size(int.Parse(resPartsString[0]), int.Parse(resPartsString[1]));
                        }
                        catch
                        {
                            return null;
                        }
                    }
                }

                res.Protocol = protocol;

                // A missing or unparsable duration or bit rate does not reject the item; each
                // falls back to zero.
                try
                {
                    res.Duration = TimeSpan.Parse(LibraryContainer.ResourceItems[index].Duration);
                }
                catch
                {
                    res.Duration = TimeSpan.Zero;
                }

                try
                {
                    res.Bitrate = int.Parse(LibraryContainer.ResourceItems[index].BitRate);
                }
                catch
                {
                    res.Bitrate = 0;
                }


                return res;
            }
            catch
            {
                return null;
            }
        }



 

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            // The event is raised only when at least one handler is attached.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        public override string ToString()
        {
            return LibraryContainer.Title;
        }

        public string Tag
        {
            get
            {
                return LibraryContainer.Tag;
            }
        }
}
}
