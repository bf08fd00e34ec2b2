/*
 * Carries one ATS alert's date, system name, script name, action and symbol as plain settable
 * properties.
 */
using System;

namespace LORRIRIA.Classes
{
    public class ATSAlertViewModel
    {
        public DateTime Date { get; set; }
        public string SystemName { get; set; }
        public string  ScriptName { get; set; }
        public string Action { get; set; }
        public string Symbol { get; set; }
    }
}
