extern alias program;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Xml.Serialization;
using LORRIRIA.Helpers;
using LORRIRIA.Interfaces;
using LORRIRIA.GlobalSettings;
using program::LORRIRIA.MwiWindows;
using program::LORRIRIA.SettingsManagers;
using program::LORRIRIA.SmartTrader;
using program::LORRIRIA.Windows;
using Moq;
using NUnit.Framework;
using SmartTraderService;

namespace LORRIRIA.Tests
{
    // The main window, its child windows and the journal view are WPF controls, which Mono does not
    // load; these tests go through what they rest on: the workspace state they save and restore and
    // the keyboard-shortcut editor over the shortcut manager.
    [TestFixture]
    public class MainWindowTests
    {
        [Test]
        public void WorkspaceState_ComesBackFromXmlWithItsChildWindowsAndTheirState()
        {
            var chartId = Guid.NewGuid();
            var state = new MwiWindowState { TileType = ETileType.Tile, ScreenResolution = new Size(1920, 1080) };
            state.ChildStates.Add(new MwiChildStateItem
            {
                Left = 25, Top = 50, ZIndex = 3,
                State = new MwiChildState { Id = chartId, ContentType = "LORRIRIA.WebkitBrowser.ucWebBrowser, LORRIRIA", ContentState = "http://page.example/", Title = "Tutorials", Width = 400, Height = 300, IsMaxminized = true }
            });
            state.DetachedChildStates.Add(new MwiChildStateItem
            {
                Left = -1200, Top = 10, ZIndex = -1, Width = 800, Height = 600, RestoreBounds = new Rect(-1200, 10, 800, 600),
                State = new MwiChildState { Id = Guid.NewGuid(), Title = "Journal", IsMinimized = false }
            });

            var serializer = new XmlSerializer(typeof(MwiWindowState));
            var text = new StringWriter();
            serializer.Serialize(text, state);
            var loaded = (MwiWindowState)serializer.Deserialize(new StringReader(text.ToString()));

            Assert.AreEqual(ETileType.Tile, loaded.TileType);
            Assert.AreEqual(new Size(1920, 1080), loaded.ScreenResolution);
            var chart = loaded.ChildStates.Single();
            Assert.AreEqual(new[] { 25.0, 50.0, 3 }, new[] { chart.Left, chart.Top, chart.ZIndex });
            Assert.AreEqual(chartId, chart.State.Id);
            Assert.AreEqual("http://page.example/", chart.State.ContentState);
            Assert.AreEqual("LORRIRIA.WebkitBrowser.ucWebBrowser, LORRIRIA", chart.State.ContentType);
            Assert.IsTrue(chart.State.IsMaxminized);
            Assert.AreEqual(new Rect(-1200, 10, 800, 600), loaded.DetachedChildStates.Single().RestoreBounds);
            Assert.IsEmpty(loaded.MaximizedChildStates);
        }

        [Test]
        public void KeyboardShortcuts_GiveTheKeysToTheNewActionAndTakeThemFromTheOldOne()
        {
            List<ShortCutDefinition> applied = null;
            var manager = new Mock<IShortCutManager>();
            manager.Setup(m => m.GetCurrentScheme()).Returns(ShortCutHelper.DefaultScheme.Select(d => d.Clone()).ToList());
            manager.Setup(m => m.SetScheme(It.IsAny<List<ShortCutDefinition>>())).Callback<List<ShortCutDefinition>>(s => applied = s);
            var editor = new KeyboardShortcutsViewModel(manager.Object);

            ShortCutDefinition previousOwner;
            var newChart = editor.Definitions.Single(d => d.Action == UserActions.NewChart);
            Assert.IsTrue(editor.Assign(newChart, ModifierKeys.Alt, Key.T, out previousOwner));
            Assert.AreEqual(UserActions.TrendLine, previousOwner.Action);
            editor.Apply();

            var onAltT = applied.Where(d => d.IsEnabled && d.Modifier == ShortCutModifiers.Alt && d.Key == Key.T).ToList();
            Assert.AreEqual(UserActions.NewChart, onAltT.Single().Action);
            Assert.AreEqual(Key.None, applied.Single(d => d.Action == UserActions.TrendLine).Key);
        }

        [Test]
        public void KeyboardShortcuts_RefuseKeysThatShortcutsDoNotUse()
        {
            var manager = new Mock<IShortCutManager>();
            manager.Setup(m => m.GetCurrentScheme()).Returns(ShortCutHelper.DefaultScheme.Select(d => d.Clone()).ToList());
            var editor = new KeyboardShortcutsViewModel(manager.Object);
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
