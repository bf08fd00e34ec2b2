/*
 * Builds keyboard shortcut data from the UserActions enum through reflection. The static
 * constructor walks each enum value once, grouping actions by their ActionGroupAttribute name and,
 * for values that have both an ActionDefinitionAttribute and a DescriptionAttribute, adding a
 * default ShortCutDefinition. Static helpers then check whether a key may be used, turn WPF
 * modifier flags into the ShortCutModifiers enum, and produce display text for a key.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using LORRIRIA.Interfaces;

namespace LORRIRIA.Helpers
{
    public static class ShortCutHelper
    {
        /// <summary>
        /// Keys allowed beyond the digit, letter and F1 to F9 ranges tested in AreKeyAllowed.
        /// </summary>
        static readonly List<Key> _allowedKeys;

        static ShortCutHelper()
        {
            _allowedKeys = new List<Key>
                               {
                                   Key.OemMinus,
                                   Key.OemPlus,
                                   Key.Insert,
                                   Key.Home,
                                   Key.Prior,
                                   Key.Next,
                                   Key.Delete,
                                   Key.End,
                                   Key.Add,
                                   Key.Subtract,
                                   Key.Multiply,
                                   Key.Divide,
                                   Key.Escape,
                                   Key.Up,
                                   Key.Down
                               };
            #region Shortcuts groups

            ShortCutsGroups = new Dictionary<string, List<UserActions>>();
            DefaultScheme = new List<ShortCutDefinition>();
            Type type = typeof(UserActions);
            foreach (var value in Enum.GetValues(type))
            {
                // Looks the enum member up by its name so its attributes can be read; values with
                // no matching member are skipped.
                MemberInfo[] memInfo = type.GetMember(value.ToString());
                if (memInfo.Length == 0) continue;

                InitShortCutgroups((UserActions)value, memInfo);
                InitDefaultScheme((UserActions)value, memInfo);
            }

            #endregion
        }

        /// <summary>
        /// Key = Groupname,
        /// Value = Actions
        /// </summary>
        public static Dictionary<string, List<UserActions>> ShortCutsGroups { get; private set; }

        /// <summary>
        /// One entry per action carrying both attributes, in the order Enum.GetValues returns the
        /// values.
        /// </summary>
        public static List<ShortCutDefinition> DefaultScheme { get; private set; }

        /// <summary>
        /// Only exact combinations match: Control|Shift|Alt, or any set including the Windows key,
        /// gives null.
        /// </summary>
        public static ShortCutModifiers? ConvertModifiers(ModifierKeys key)
        {
            if (key == (ModifierKeys.Control | ModifierKeys.Shift)) return ShortCutModifiers.CtrlAndShift;
            if (key == (ModifierKeys.Alt | ModifierKeys.Control)) return ShortCutModifiers.CtrlAndAlt;
            if (key == (ModifierKeys.Alt | ModifierKeys.Shift)) return ShortCutModifiers.ShiftAndAlt;
            if (key == ModifierKeys.Control) return ShortCutModifiers.Ctrl;
            if (key == ModifierKeys.Shift) return ShortCutModifiers.Shift;
            if (key == ModifierKeys.Alt) return ShortCutModifiers.Alt;
            if (key == ModifierKeys.None) return ShortCutModifiers.None;

            return null;
        }

        public static bool AreKeyAllowed(Key key)
        {
            // Relies on the WPF Key enum placing D0 to D9 directly before A to Z, so one range
            // covers both; F10 and above give false because they are neither in range nor listed.
            if ((key >= Key.D0 && key <= Key.Z) || (key >= Key.F1 && key <= Key.F9))
                return true;
            return _allowedKeys.Contains(key);
        }

        public static string GetKeyString(Key key)
        {
            if (key == Key.None) return string.Empty;
            // Strips the "D" prefix from digit keys, so D5 becomes "5".
            if (key >= Key.D0 && key <= Key.D9) return key.ToString().Replace("D", string.Empty);
            // OemMinus becomes "Minus" and OemPlus becomes "Plus".
            if (key == Key.OemMinus || key == Key.OemPlus) return key.ToString().Replace("Oem", string.Empty);

            return key.ToString();
        }

        private static void InitShortCutgroups(UserActions action, MemberInfo[] memInfo)
        {
            // Reads attributes declared on the member itself, and only the first group attribute
            // is used.
            List<ActionGroupAttribute> groupAttrs = memInfo[0].GetCustomAttributes(typeof(ActionGroupAttribute), false).OfType<ActionGroupAttribute>().ToList();
            if (groupAttrs.Count == 0) return;
            ActionGroupAttribute groupAttribute = groupAttrs.First();
            // Actions join their group's list in enum iteration order, and a group is created the
            // first time its name appears.
            if (ShortCutsGroups.ContainsKey(groupAttribute.GroupName))
            {
                ShortCutsGroups[groupAttribute.GroupName].Add(action);
            }
            else
            {
                ShortCutsGroups.Add(groupAttribute.GroupName, new List<UserActions> { action });
            }
        }

        private static void InitDefaultScheme(UserActions action, MemberInfo[] memInfo)
        {
            List<ActionDefinitionAttribute> schemeAttrs = memInfo[0].GetCustomAttributes(typeof(ActionDefinitionAttribute), false).OfType<ActionDefinitionAttribute>().ToList();
            List<DescriptionAttribute> descriptionAttrs = memInfo[0].GetCustomAttributes(typeof(DescriptionAttribute), false).OfType<DescriptionAttribute>().ToList();
            // Actions lacking either attribute get no default shortcut, even when they belong to a
            // group.
            if (schemeAttrs.Count == 0 || descriptionAttrs.Count == 0) return;
            ActionDefinitionAttribute schemeAttribute = schemeAttrs.First();
            DescriptionAttribute descriptionAttribute = descriptionAttrs.First();

            DefaultScheme.Add(new ShortCutDefinition
                                  {
                                      Action = action,
                                      Key = schemeAttribute.Key,
                                      IsEnabled = schemeAttribute.IsEnabled,
                                      Modifier = schemeAttribute.Modifier,
                                      ActionName = descriptionAttribute.Description
                                  });
        }
    }
}
