using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using LORRIRIA.Helpers;
using LORRIRIA.Interfaces;

namespace LORRIRIA.Windows
{
    /// <summary>
    /// Edits a copy of the shortcut scheme; Apply hands it to the shortcut manager. A key that is
    /// given to an action is taken from the action that had it before.
    /// </summary>
    public class KeyboardShortcutsViewModel
    {
        private readonly IShortCutManager _manager;

        public KeyboardShortcutsViewModel(IShortCutManager manager)
        {
            _manager = manager;
            Definitions = Copy(manager.GetCurrentScheme());
        }

        /// <summary>
        /// The scheme being edited, in the order of the action groups.
        /// </summary>
        public List<ShortCutDefinition> Definitions { get; private set; }

        /// <summary>
        /// Binds the key and modifiers to the action of definition. Returns false, changing
        /// nothing, for a key or a combination of modifiers that shortcuts do not use. An enabled
        /// action holding the same keys loses them and is returned in previousOwner.
        /// </summary>
        public bool Assign(ShortCutDefinition definition, ModifierKeys modifiers, Key key, out ShortCutDefinition previousOwner)
        {
            previousOwner = null;
            var modifier = ShortCutHelper.ConvertModifiers(modifiers);
            if (modifier == null || !ShortCutHelper.AreKeyAllowed(key))
                return false;

            previousOwner = Definitions.FirstOrDefault(d => d != definition && d.IsEnabled && d.Key == key && d.Modifier == modifier.Value);
            if (previousOwner != null)
            {
                previousOwner.Key = Key.None;
                previousOwner.Modifier = ShortCutModifiers.None;
                previousOwner.IsEnabled = false;
            }

            definition.Key = key;
            definition.Modifier = modifier.Value;
            definition.IsEnabled = true;
            return true;
        }

        public void ResetToDefault()
        {
            Definitions = Copy(_manager.GetDefaultScheme());
        }

        public void Apply()
        {
            _manager.SetScheme(Definitions.Select(d => d.Clone()).ToList());
        }

        private static List<ShortCutDefinition> Copy(IEnumerable<ShortCutDefinition> scheme)
        {
            var order = ShortCutHelper.ShortCutsGroups.SelectMany(g => g.Value).ToList();
            return scheme.Select(d => d.Clone()).OrderBy(d => order.IndexOf(d.Action)).ToList();
        }
    }
}
