/*
 * Holds one note's data (id, title, text body or byte data, type, category and dates) and tells
 * subscribers when its display visibility changes. Subscribers sit in a delegate field that is
 * updated without locks. The constructors add an empty handler first, so the notify method can
 * call it without a null check. Update copies content fields from another note. Equals compares
 * title, category title and type, and also the body for text notes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Xml.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Data.SQLite;
using System.Data.Common;

namespace ElNotes
{
    public class Note : INotifyPropertyChanged
    {
        private PropertyChangedEventHandler propertyChanged;
        public event PropertyChangedEventHandler PropertyChanged
        {
            // Reads the current delegate and combines the new handler into it, then swaps the
            // result in only if the field still holds what was read. If another thread changed the
            // field in between, CompareExchange returns that newer value, and the loop retries
            // from it.
            add
            {
                PropertyChangedEventHandler propertyChanged2 = this.propertyChanged;
                PropertyChangedEventHandler propertyChangedEventHandler;
                do
                {
                    propertyChangedEventHandler = propertyChanged2;
                    PropertyChangedEventHandler value2 = (PropertyChangedEventHandler)Delegate.Combine(propertyChangedEventHandler, value);
                    propertyChanged2 = Interlocked.CompareExchange<PropertyChangedEventHandler>(ref this.propertyChanged, value2, propertyChangedEventHandler);
                }
                while (propertyChanged2 != propertyChangedEventHandler);
            }
            // Same compare-and-swap retry as add, but uses Delegate.Remove to take the handler
            // out.
            remove
            {
                PropertyChangedEventHandler propertyChanged2 = this.propertyChanged;
                PropertyChangedEventHandler propertyChangedEventHandler;
                do
                {
                    propertyChangedEventHandler = propertyChanged2;
                    PropertyChangedEventHandler value2 = (PropertyChangedEventHandler)Delegate.Remove(propertyChangedEventHandler, value);
                    propertyChanged2 = Interlocked.CompareExchange<PropertyChangedEventHandler>(ref this.propertyChanged, value2, propertyChangedEventHandler);
                }
                while (propertyChanged2 != propertyChangedEventHandler);
            }
        }
        /// <summary>
        /// Assumes the field is non-null, which the constructors ensure by adding an empty handler.
        /// </summary>
        protected void NotifyPropertyChanged(String propertyName) { this.propertyChanged(this, new PropertyChangedEventArgs(propertyName)); }

        public long Id { get; set; }
        public String Title { get; set; }
        private String body;
        public String Body { get { return body; } set { body = value; } }
        public String BodyWithDelay 
        { 
            get 
            {
                // Blocks the calling thread for 200 ms before returning the same text as Body.
                Thread.Sleep(200);
                return body;
            } 
            set
            {
                body = value;
            } 
        }
        public byte[] Data { get; set; }
        public NoteTypes NType { get; set; }
        public bool? IsTextVisible { get; set; }
        private Visibility isVis;
        /// <summary>
        /// ShowVisibility is the only property here that raises PropertyChanged, so bindings to the
        /// other properties do not refresh when they change.
        /// </summary>
        public Visibility ShowVisibility { get { return isVis; } set { isVis = value; NotifyPropertyChanged("ShowVisibility"); } }
        public DateTime LastUpdateDate { get; set; }
        public DateTime CreationDate { get; set; }
        /// <summary>
        /// Formatted with the date format of the current thread's culture.
        /// </summary>
        public String LastUpdateUIString { get { return LastUpdateDate.ToString(System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat); } }
        
        public Category NCategory { get; set; }

        public Note()
        {
            propertyChanged += (c, e) => { };
            IsTextVisible = false;
            // An Id of -1 marks a note that was made without an id.
            this.Id = -1;
        }

        public Note(long id)
        {
            propertyChanged += (c, e) => { };
            IsTextVisible = false;
            this.Id = id;
        }

        public override string ToString()
        {
            return this.Title + " " + this.LastUpdateUIString + " " + this.NType;
        }

        /// <summary>
        /// Id, NType, the dates and the visibility fields keep their current values.
        /// </summary>
        public void Update(Note n)
        {
            this.Title = n.Title;
            this.Body = n.Body;
            this.Data = n.Data;
            this.NCategory = n.NCategory;
        }

        public override bool Equals(object obj)
        {
            // The base is object, so this first checks whether both references point to the same
            // instance.
            if (base.Equals(obj)) 
                return true;
            if (obj is Note )
            {
                Note n = obj as Note;
                if (this.Title == n.Title && this.NCategory.Title == n.NCategory.Title && this.NType == n.NType)
                {
                    if (this.NType == NoteTypes.Text && this.Body == n.Body)
                        return true;
                    else if (this.NType == NoteTypes.Audio)
                        return true;
                }
                return false;
            }
            return false;
        }

        public override int GetHashCode()
        {
            // Uses only Id, and the cast to int drops the high bits of large sums.
            return (int)(12345678 + Id);
        }
    }
}
