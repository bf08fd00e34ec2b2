/*
 * Property-grid dialog that edits a trade script object in place and undoes those edits unless it
 * was confirmed. The constructor keeps a snapshot of the editable state before binding the grid to
 * the object. For an IndicatorTS that is its parameter list, and for a FixedValueTS or TimeTS it
 * is the Value. When the dialog closes without DialogResult true, the snapshot is written back to
 * the object.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using LORRIRIA.Classes;

namespace LORRIRIA.Auto_Trading_System
{
    /// <summary>
    /// Interaction logic for wndModifyObject.xaml
    /// </summary>
    public partial class wndModifyObject 
    {
        private readonly List<IndicatorParameterEx> _oldIndicatorParams;
        private readonly double _oldValueParam;
        private readonly DateTime _oldTime;
        private readonly TradeScriptObjectBase _obj;
        public wndModifyObject(TradeScriptObjectBase obj)
        {
            InitializeComponent();
            _obj = obj;
            // Each parameter is copied into a new object with only DefaultValue, Name,
            // ParameterType and ValueType. Edits made to the originals through the grid therefore
            // do not reach the snapshot.
            _oldIndicatorParams = new List<IndicatorParameterEx>();
            if(obj is IndicatorTS)
                foreach (var p in (obj as IndicatorTS).Params)
                    _oldIndicatorParams.Add(new IndicatorParameterEx { DefaultValue = p.DefaultValue, Name = p.Name, ParameterType = p.ParameterType, ValueType = p.ValueType });
            else
                if (obj is FixedValueTS)
                    _oldValueParam = (obj as FixedValueTS).Value;
                else
                    if (obj is TimeTS)
                        _oldTime = (obj as TimeTS).Value;
            // The grid edits obj directly, so changes apply as soon as they are typed.
            pgModify.SelectedObject = obj;
            pgModify.CustomHeader = obj.Name;

        }

        private void WndModifyObject_OnClosing(object sender, CancelEventArgs e)
        {
            // Only a true result keeps the edits. False, or null when the window is closed from
            // its title bar, falls through to the restore.
            if(DialogResult.HasValue)
            {
                if (DialogResult.Value) return;
            }

            if(_obj is IndicatorTS)
            {
                (_obj as IndicatorTS).Params = _oldIndicatorParams;
                return;
            }
            if(_obj is FixedValueTS)
            {
                (_obj as FixedValueTS).Value = _oldValueParam;
                return;
            }
            if(_obj is TimeTS)
            {
                (_obj as TimeTS).Value = _oldTime;
            }
        }

        private void Ok_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void Cancel_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
