using System;
using System.Collections.Generic;
using System.Linq;

namespace LORRIRIA.AppTemplate
{
    /// <summary>
    /// Layout of the left, right and bottom panels: whether each is shown or collapsed, its size,
    /// its placeholders (one tab control each) and the saved states of the docked tools.
    /// </summary>
    [Serializable]
    public class AppTemplateResoreSettings
    {
        public AppTemplateResoreSettings()
        {
            LftPlaceHolders = new List<PlaceHolder>();
            RghPlaceHolders = new List<PlaceHolder>();
            BtmPlaceHolders = new List<PlaceHolder>();
            SaveItems = new List<ElementSaveItem>();
        }

        public bool ShowLeftPnl { get; set; }

        public bool ShowRightPnl { get; set; }

        public bool ShowBtmPnl { get; set; }

        public bool IsLeftPnlCollapsed { get; set; }

        public bool IsRightPnlCollapsed { get; set; }

        public bool IsBtmPnlCollapsed { get; set; }

        public double LeftPnlWith { get; set; }

        public double RightPnlWith { get; set; }

        public double BtmPnlHeight { get; set; }

        public List<PlaceHolder> LftPlaceHolders { get; set; }

        public List<PlaceHolder> RghPlaceHolders { get; set; }

        public List<PlaceHolder> BtmPlaceHolders { get; set; }

        public List<ElementSaveItem> SaveItems { get; set; }

        /// <summary>
        /// Copy whose placeholder lists can be edited without touching this one; the saved tool
        /// states are shared.
        /// </summary>
        public AppTemplateResoreSettings Clone()
        {
            var copy = (AppTemplateResoreSettings)MemberwiseClone();
            copy.LftPlaceHolders = LftPlaceHolders.Select(p => p.Clone()).ToList();
            copy.RghPlaceHolders = RghPlaceHolders.Select(p => p.Clone()).ToList();
            copy.BtmPlaceHolders = BtmPlaceHolders.Select(p => p.Clone()).ToList();
            copy.SaveItems = SaveItems != null ? SaveItems.ToList() : null;
            return copy;
        }
    }
}
