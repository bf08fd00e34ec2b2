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
using program::LORRIRIA.MwiWindows;
using program::LORRIRIA.Windows;
using Moq;
using NUnit.Framework;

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
    }
}
