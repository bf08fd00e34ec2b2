/*
 * Defines a serializable container of window-type items and its copy logic. A PlaceHolder owns an
 * observable list of PlaceHolderItem entries. Its Clone copies the container and fills a new list
 * with per-item clones, and both types expose PropertyChanged for binding.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Collections.ObjectModel;

using LORRIRIA.Interfaces;
using LORRIRIA.Indicators;
using LORRIRIA.Helpers;
using SharpVectors.Converters;
using JetBrains.Annotations;
using System.ComponentModel;
using Microsoft.Win32;
using NLog;
using System.Xml.Serialization;

namespace LORRIRIA.AppTemplate
{
    [Serializable]
    public class PlaceHolder : INotifyPropertyChanged
    {
        /// <summary>
        /// ID is excluded from XML, so when XmlSerializer rebuilds a PlaceHolder through the
        /// parameterless constructor, it carries a fresh GUID rather than the saved one.
        /// </summary>
        [XmlIgnore]
        public string ID { get; private set; }

        public ObservableCollection<PlaceHolderItem> HolderItems { get; set; }

        public PlaceHolder()
        {
            HolderItems = new ObservableCollection<PlaceHolderItem>();
            ID = Guid.NewGuid().ToString();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        [NotifyPropertyChangedInvocator] protected virtual void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The copy keeps the source's ID but gets its own collection of item clones, so adding or
        /// removing items on the copy leaves the source list untouched.
        /// </summary>
        public PlaceHolder Clone()
        {
            var p = this.MemberwiseClone() as PlaceHolder;
            p.ID = this.ID;
            p.HolderItems = new ObservableCollection<PlaceHolderItem>(this.HolderItems.Select(p1 => p1.Clone()));
            return p;
        }
    }

    [Serializable]
    public class PlaceHolderItem : INotifyPropertyChanged
    {
        [XmlIgnore]
        public string ID { get; private set; }

        public EWindowType WindowType { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
        [JetBrains.Annotations.NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// A member-by-member copy is enough here because the fields are a string and an enum
        /// value.
        /// </summary>
        public PlaceHolderItem Clone()
        {
            var p = this.MemberwiseClone() as PlaceHolderItem;

            return p;
        }
    }
}
