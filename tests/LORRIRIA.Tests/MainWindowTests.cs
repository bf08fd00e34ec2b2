extern alias program;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Input;
using LORRIRIA.Helpers;
using LORRIRIA.Interfaces;
using LORRIRIA.GlobalSettings;
using program::LORRIRIA.SettingsManagers;
using program::LORRIRIA.ShortCuts;
using program::LORRIRIA.SmartTrader;
using program::LORRIRIA.Windows;
using NUnit.Framework;
using SmartTraderService;

namespace LORRIRIA.Tests
{
    // The main window, its child windows and the journal view are WPF controls, which Mono does not
    // load; these tests go through what they rest on: the keyboard-shortcut editor over the shortcut
    // manager and the export to SmartTrader.
    [TestFixture]
    public class MainWindowTests
    {
        /// <summary>
        /// The editor over the program's shortcut manager holding the default scheme, as Core sets
        /// it up; the main window and the charts hand their keys to DoAction.
        /// </summary>
        [Test]
        public void KeyboardShortcuts_GiveTheKeysToTheNewActionAndTakeThemFromTheOldOne()
        {
            var manager = new ShortCutManager();
            manager.SetScheme(manager.GetDefaultScheme());
            var actions = new List<UserActions>();
            manager.OnAction += (s, e) => actions.Add(e.UserActions);
            var editor = new KeyboardShortcutsViewModel(manager);

            ShortCutDefinition previousOwner;
            var newChart = editor.Definitions.Single(d => d.Action == UserActions.NewChart);
            Assert.IsTrue(editor.Assign(newChart, ModifierKeys.Alt, Key.T, out previousOwner));
            Assert.AreEqual(UserActions.TrendLine, previousOwner.Action);
            manager.DoAction(ModifierKeys.Alt, Key.T, null);
            editor.Apply();
            manager.DoAction(ModifierKeys.Alt, Key.T, null);

            CollectionAssert.AreEqual(new[] { UserActions.TrendLine, UserActions.NewChart }, actions, "the edit takes effect on Apply");
            Assert.AreEqual(Key.None, manager.GetCurrentScheme().Single(d => d.Action == UserActions.TrendLine).Key);
        }

        [Test]
        public void KeyboardShortcuts_RefuseKeysThatShortcutsDoNotUse()
        {
            var manager = new ShortCutManager();
            manager.SetScheme(manager.GetDefaultScheme());
            var editor = new KeyboardShortcutsViewModel(manager);
            var trendLine = editor.Definitions.Single(d => d.Action == UserActions.TrendLine);

            ShortCutDefinition previousOwner;
            Assert.IsFalse(editor.Assign(trendLine, ModifierKeys.Alt | ModifierKeys.Control | ModifierKeys.Shift, Key.N, out previousOwner));
            Assert.IsFalse(editor.Assign(trendLine, ModifierKeys.Control, Key.F10, out previousOwner));
            Assert.AreEqual(Key.T, trendLine.Key);
            Assert.AreEqual(ShortCutModifiers.Alt, trendLine.Modifier);
        }

        /// <summary>
        /// The ribbon's export to SmartTrader, through SmartTraderExportManager's sign-in and sending
        /// over the SmartTrader stand-in. ExportToST itself is not reached: its remembered credentials,
        /// dialog and messages go through Core and WPF, which Mono does not load, and so do its choice
        /// of the workspace folder's files and WorkspaceSettingsManager's writing of them: the test
        /// writes the files itself.
        /// </summary>
        [Test]
        public void ExportToSmartTrader_SendsTheWorkspaceFilesAfterTheSignIn_AndNothingOnAWrongPassword()
        {
            var dir = Path.Combine(Path.GetTempPath(), "st-" + Guid.NewGuid().ToString("N"));
            var workspaces = new[] { Path.Combine(dir, "Main.wsp"), Path.Combine(dir, "Stocks.wsp") };
            Directory.CreateDirectory(dir);
            File.WriteAllText(workspaces[0], "<WorkspaceSaveItem>main</WorkspaceSaveItem>");
            File.WriteAllText(workspaces[1], "<WorkspaceSaveItem>stocks</WorkspaceSaveItem>");
            STService.DataFile = Path.Combine(dir, "accounts.txt");
            STService.StorageFolder = Path.Combine(dir, "Received");
            File.WriteAllText(STService.DataFile, "# accounts\n2.0\ntrader   secret\n");
            try
            {
                var manager = new SmartTraderExportManager();
                Assert.AreEqual(STLoginResult.WrongCredentials, manager.Login("trader", "Secret"));
                Assert.IsFalse(Directory.Exists(STService.StorageFolder), "nothing is sent on a wrong password");

                Assert.AreEqual(STLoginResult.AllIsOk, manager.Login("trader", "secret"));
                Assert.AreEqual(2, manager.SendWorkspaces(workspaces));
                var received = Path.Combine(STService.StorageFolder, "trader");
                CollectionAssert.AreEquivalent(new[] { "Main.wsp", "Stocks.wsp" }, Directory.GetFiles(received).Select(Path.GetFileName));
                Assert.AreEqual("<WorkspaceSaveItem>stocks</WorkspaceSaveItem>", File.ReadAllText(Path.Combine(received, "Stocks.wsp")));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Test]
        public void SmartTraderSignIn_AsksAnUpgradeBelowTheServedVersionByNumber_AndFailsWithoutTheService()
        {
            var version = new Version(UltimateChartSettings.Version);
            var dir = Path.Combine(Path.GetTempPath(), "st-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            STService.DataFile = Path.Combine(dir, "accounts.txt");
            try
            {
                var manager = new SmartTraderExportManager();
                File.WriteAllText(STService.DataFile, new Version(version.Major, version.Minor, version.Build + 10, 0) + "\ntrader secret\n");
                Assert.AreEqual(STLoginResult.NeedUpgrade, manager.Login("trader", "secret"), "versions compare by number, not as text");
                File.WriteAllText(STService.DataFile, version + "\ntrader secret\n");
                Assert.AreEqual(STLoginResult.AllIsOk, manager.Login("trader", "secret"));

                File.Delete(STService.DataFile);
                Assert.AreEqual(STLoginResult.ConnectionIssue, manager.Login("trader", "secret"));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
