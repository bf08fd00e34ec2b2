using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using LORRIRIA.Helpers;
using LORRIRIA.Interfaces;

namespace LORRIRIA.ShortCuts
{
    /// <summary>
    /// Keeps the current shortcut scheme and turns a pressed key with its modifiers into the action
    /// of the enabled definition bound to them.
    /// </summary>
    public class ShortCutManager : IShortCutManager
    {
        private readonly object _locker = new object();
        private List<ShortCutDefinition> _scheme = new List<ShortCutDefinition>();

        public event EventHandler<UserActionArgs> OnAction;

        /// <summary>
        /// Keys with modifiers the scheme can't hold, and keys bound to nothing, do nothing.
        /// </summary>
        public void DoAction(ModifierKeys modifier, Key key, object invoker)
        {
            var mod = ShortCutHelper.ConvertModifiers(modifier);
            if (mod == null || key == Key.None)
                return;

            ShortCutDefinition definition;
            lock (_locker)
                definition = _scheme.FirstOrDefault(p => p.IsEnabled && p.Key == key && p.Modifier == mod.Value);
            if (definition == null)
                return;

            var handler = OnAction;
            if (handler != null)
                handler(this, new UserActionArgs(definition.Action, invoker));
        }

        public List<ShortCutDefinition> GetDefaultScheme()
        {
            return ShortCutHelper.DefaultScheme.Select(p => p.Clone()).ToList();
        }

        /// <summary>
        /// Copies, so editing them changes nothing until SetScheme.
        /// </summary>
        public List<ShortCutDefinition> GetCurrentScheme()
        {
            lock (_locker)
                return _scheme.Select(p => p.Clone()).ToList();
        }

        public void SetScheme(List<ShortCutDefinition> definitions)
        {
            lock (_locker)
                _scheme = definitions.ToList();
        }

        /// <summary>
        /// An action the scheme doesn't hold is left out.
        /// </summary>
        public void UpdateScheme(UserActions actions, Key key, ShortCutModifiers mod, bool isActive)
        {
            lock (_locker)
            {
                var definition = _scheme.FirstOrDefault(p => p.Action == actions);
                if (definition == null)
                    return;
                definition.Key = key;
                definition.Modifier = mod;
                definition.IsEnabled = isActive;
            }
        }
    }
}
