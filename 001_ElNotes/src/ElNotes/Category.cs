/*
 * Models a note category whose title and note count are combined into the text shown in the UI,
 * and tells bound views when that text changes. Setting Title or NotesCount raises PropertyChanged
 * for DisplayedString, which is recomputed from ToString on every read. Id and the two dates are
 * plain values that raise no notifications.
 */
using System.ComponentModel;
using System;

namespace ElNotes
{
    public class Category : INotifyPropertyChanged
    {

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the event only when a handler is attached, so setters called before anything is
        /// bound, such as from the constructors, do nothing extra.
        /// </summary>
        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }


        /// <summary>
        /// Number of notes belonging to this category.
        /// </summary>
        private int _numberOfNotes;
        public int NotesCount
        {
            get
            {
                return _numberOfNotes;
            }
            set
            {
                _numberOfNotes = value;
                // Only DisplayedString is announced, because the count is shown through that text.
                NotifyPropertyChanged("DisplayedString");
            }

        }

        /// <summary>
        /// String to display in the UI.
        /// </summary>
        public string DisplayedString
        {
            get
            {
                // Has no backing field, so it stays current only because the Title and NotesCount
                // setters raise its name.
                return ToString();
            }
        }

        private long _id;
        public long Id
        {
            get
            {
                return _id;
            }
            set
            {
                this._id = value;
            }
        }

        private string mTitle;
        public string Title
        {
            get
            {
                return mTitle;
            }
            set
            {
                mTitle = value;
                NotifyPropertyChanged("Title");
                // The displayed text includes the title too.
                NotifyPropertyChanged("DisplayedString");
            }
        }

        public Category()
        {
            NotesCount = 0;
            Id = -1;
        }

        /// <summary>
        /// Defaults to DateTime.MinValue until set.
        /// </summary>
        private DateTime mLastUpdateDate;
        public DateTime LastUpdateDate
        {
            get
            {
                return mLastUpdateDate;
            }
            set
            {
                this.mLastUpdateDate = value;
            }
        }


        private DateTime mCreationDate;
        public DateTime CreationDate
        {
            get
            {
                return mCreationDate;
            }
            set
            {
                this.mCreationDate = value;
            }
        }

        /// <summary>
        /// String representation of the Category.
        /// </summary>
        public override string ToString()
        {
            // For Title "Work" and NotesCount 3 this gives "Work (3)". A null Title gives " (3)".
            return string.Format("{0} ({1})", Title, NotesCount);
        }

        /// <summary>
        /// NotesCount is not set here and keeps the int default of 0.
        /// </summary>
        public Category(long id, string title)
        {
            Id = id;
            Title = title;
        }


    }
}
