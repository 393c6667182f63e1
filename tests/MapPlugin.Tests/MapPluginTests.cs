/*
 * Tests drive the map plug-in through an in-memory client and check what it hands back. Each test
 * loads the plug-in into a RecordingClient, sometimes with saved settings filled in first. It then
 * feeds the plug-in received lines, typed commands or option changes, and asserts on three things:
 * the logged output calls, the saved settings and the values GetOptions reports. xUnit builds a
 * new MapPluginTests for each test, so no client, plug-in or log is shared between tests.
 */
using System.Collections.Generic;
using System.Linq;
using MapPlugin;
using MudBringer.PluginAPI;
using Xunit;

namespace MapPlugin.Tests
{
    // Records what the plug-in hands to the client, one string a call.
    public class RecordingClient : IMudClient
    {
        /// <summary>
        /// Tests fill this before OnLoad to act as saved settings, and read it afterwards to see
        /// what was saved; nothing reaches disk.
        /// </summary>
        public Dictionary<string, string> Settings { get; } = new Dictionary<string, string>();
        /// <summary>
        /// Calls are kept in order. SendText text is stored bare, so "/showme" and "/window"
        /// commands appear as typed, while every other call gets a prefix that tests match with
        /// StartsWith.
        /// </summary>
        public List<string> Calls { get; } = new List<string>();

        /// <summary>
        /// An unknown key gives null, which the plug-in sees as a setting never saved.
        /// </summary>
        public string? GetPluginSetting(string key) => Settings.TryGetValue(key, out var value) ? value : null;
        public void SetPluginSetting(string key, string value) => Settings[key] = value;
        public void SendText(string text) => Calls.Add(text);
        public void SendToWindow(string window, string text) => Calls.Add($"window {window}: {text}");
        public void ClearDashboardTextBox(string dashboard, string textBox) => Calls.Add($"clear {dashboard}/{textBox}");
        public void WriteToDashboardTextBox(string dashboard, string textBox, string text) => Calls.Add($"write {dashboard}/{textBox}: {text}");
        public void SetDashboardTextBoxFontSize(string dashboard, string textBox, int size) => Calls.Add($"font size {dashboard}/{textBox}: {size}");
        public void SetDashboardTextBoxFontStretch(string dashboard, string textBox, double x, double y) => Calls.Add($"font stretch {dashboard}/{textBox}: {x} {y}");
    }

    public class MapPluginTests
    {
        private readonly RecordingClient _client = new RecordingClient();
        private readonly MapPluginInstance _plugin = new MapPluginInstance();

        /// <summary>
        /// Clearing Calls after OnLoad keeps the load banner out of later assertions. With an empty
        /// store, loading saves nothing, which MalformedCommand_ChangesAndSavesNothing relies on
        /// when it asserts Settings is empty.
        /// </summary>
        private MapPluginInstance Load()
        {
            _plugin.OnLoad(_client);
            _client.Calls.Clear();
            return _plugin;
        }

        /// <summary>
        /// The same text goes in as plain and ANSI line; the result holds, per line, whether the
        /// plug-in hid it from the main terminal.
        /// </summary>
        private bool[] Receive(params string[] lines) => lines.Select(l => _plugin.OnReceivedTextLine(l, l)).ToArray();

        /// <summary>
        /// ToDictionary throws on a repeated key, so this also requires every option key to be
        /// unique.
        /// </summary>
        private static Dictionary<string, string> Options(MapPluginInstance plugin) => plugin.GetOptions().ToDictionary(o => o.Key, o => o.CurrentValue);

        [Fact]
        public void Load_AppliesSavedSettingsAndSendsBanner()
        {
            _client.Settings["window"] = "Overview";
            _client.Settings["MapDashboard"] = "Dash";
            _client.Settings["MapTextBox"] = "Box";
            _client.Settings["useWindow"] = "false";
            _client.Settings["hideFromMain"] = "false";
            _client.Settings["autoClear"] = "true";
            _client.Settings["thresholds"] = "40:16,60:12";
            _client.Settings["startTriggers"] = "[[\u001Efalse\u001F<<\u001Efalse";
            _client.Settings["endTriggers"] = "]]\u001Etrue";
            _client.Settings["stretchX"] = "1.5";
            _client.Settings["stretchY"] = "0.8";

            _plugin.OnLoad(_client);

            // With useWindow off, stretch goes to the main terminal and the dashboard but not to a
            // window; compare the "/window {Map} /fontstretch" call expected further down when the
            // window is on.
            Assert.Equal(new[]
            {
                "/fontstretch 1.5 0.8",
                "font stretch Dash/Box: 1.5 0.8",
                "/showme {MapPlugin v1.5 Loaded! Routing map data to the 'Overview' window.}",
            }, _client.Calls.Take(3));
            Assert.Contains("/showme {Current start triggers: TriggerEntry { Text = [[, RequiresEol = False }, TriggerEntry { Text = <<, RequiresEol = False }}", _client.Calls);
            Assert.Contains("/showme {Use '/map hide' to toggle hiding the map in the main terminal. Currently: Showing}", _client.Calls);
            Assert.Contains("/showme {Use '/map clear' to toggle auto-clearing the window for each new map. Currently: ON}", _client.Calls);
            var options = Options(_plugin);
            // Booleans are reported capitalised, as "False", even though the saved text was
            // "false".
            Assert.Equal("False", options["useWindow"]);
            // The two saved width:size pairs replace the first two defaults and the last two
            // defaults (80:10,120:8) fill the rest.
            Assert.Equal("40:16,60:12,80:10,120:8", options["thresholds"]);
            Assert.Equal("]]\u001Etrue", options["endTriggers"]);

            // The old single-trigger settings, and stretch with the window on.
            var old = new RecordingClient();
            old.Settings["startTrigger"] = "<map>";
            old.Settings["endTrigger"] = "</map>";
            old.Settings["stretchX"] = "2";
            old.Settings["stretchY"] = "1";
            var plugin = new MapPluginInstance();
            plugin.OnLoad(old);
            // useWindow is on by default, so stretch is also sent to the default Map window.
            Assert.Contains("/window {Map} /fontstretch 2 1", old.Calls);
            var oldOptions = Options(plugin);
            // A single old start trigger becomes one entry that need not end the line; an old end
            // trigger must end it.
            Assert.Equal("<map>\u001Efalse", oldOptions["startTriggers"]);
            Assert.Equal("</map>\u001Etrue", oldOptions["endTriggers"]);
        }

        [Fact]
        public void Map_IsRoutedToWindowAndDashboardAndHiddenFromMain()
        {
            Load();
            var shown = new[] { "You stand in a field.", "┌───┐", "│ @ │", "└───┘", "Obvious exits: north" };
            // Only the top line carries ANSI colour, and only in its ansiLine, so the expected
            // block shows which version the plug-in forwards.
            var hidden = shown.Select(l => _plugin.OnReceivedTextLine(l, l.StartsWith("┌") ? "\x1b[32m" + l + "\x1b[0m" : l)).ToArray();

            // By default a line starting with "┌" opens a map and one ending with "┘" closes it;
            // the text before and after the map stays in the main terminal.
            Assert.Equal(new[] { false, true, true, true, false }, hidden);
            // Captured lines are joined with Environment.NewLine and keep their ANSI codes, and
            // the window and dashboard receive identical text.
            var block = "\x1b[32m┌───┐\x1b[0m\n│ @ │\n└───┘".Replace("\n", System.Environment.NewLine);
            // The box is 5 characters wide, within the first 32:18 threshold, so size 18 is set on
            // window and dashboard before either gets the text.
            Assert.Equal(new[]
            {
                "/window {Map} {@FontSize(18)}",
                "font size Map/MapOutput: 18",
                "window Map: " + block,
                "write Map/MapOutput: " + block,
            }, _client.Calls);
        }

        [Fact]
        public void FontSize_FollowsWidestLineAndIsSentOnlyWhenItChanges()
        {
            Load();
            // 42 characters: past 32, within 50, so the second threshold gives size 14.
            var wide = "│" + new string(' ', 40) + "│";
            Receive("┌─", wide, "─┘");
            // An identical map needs the same size, so no new size call is expected.
            Receive("┌─", wide, "─┘");
            // 92 characters: past 80, within 120, so size 8.
            Receive("┌─", wide + new string(' ', 50), "─┘");

            Assert.Equal(new[] { "/window {Map} {@FontSize(14)}", "font size Map/MapOutput: 14", "/window {Map} {@FontSize(8)}", "font size Map/MapOutput: 8" },
                _client.Calls.Where(c => c.Contains("FontSize") || c.StartsWith("font size")));
        }

        [Fact]
        public void Clear_TurnsOnAutoClearBeforeEachNewMap()
        {
            // Auto-clear starts off, so this toggle saves "true".
            Load().OnInputLine("/map clear");
            _client.Calls.Clear();
            Receive("┌─", "─┘");

            Assert.Equal("true", _client.Settings["autoClear"]);
            Assert.Equal(new[] { "/window {Map} /clearscreen", "clear Map/MapOutput" }, _client.Calls.Take(2));
            // The dashboard is cleared again right before the new map is written to it.
            Assert.Equal("clear Map/MapOutput", _client.Calls[^2]);
            Assert.StartsWith("write Map/MapOutput: ", _client.Calls[^1]);
        }

        [Theory]
        [InlineData("/map hide", "hideFromMain", "false")]
        [InlineData("/map setwindow Overview", "window", "Overview")]
        [InlineData("/map setdashboard Dash", "MapDashboard", "Dash")]
        [InlineData("/map settextbox Box", "MapTextBox", "Box")]
        [InlineData("/map usewindow off", "useWindow", "false")]
        [InlineData("/map usedashboard", "useDashboard", "false")]
        [InlineData("/map trigger [[ ]]", "endTriggers", "]]\u001Etrue")]
        [InlineData("/map size4 150 6", "thresholds", "32:18,50:14,80:10,150:6")]
        public void Command_ChangesAndSavesItsSetting(string input, string key, string saved)
        {
            // Every one of these is handled, so the client must not send it to the MUD. "/map
            // hide" and "/map usedashboard" toggle defaults of on to off, "/map usewindow off"
            // sets the value outright, and "size4 150 6" replaces the fourth pair.
            Assert.True(Load().OnInputLine(input));

            Assert.Equal(saved, _client.Settings[key]);
            // The comparison ignores case because options report booleans as "False" while the
            // store holds "false".
            Assert.Equal(saved, Options(_plugin)[key], ignoreCase: true);
        }

        [Fact]
        public void Trigger_ChangesWhatStartsAndEndsAMap()
        {
            Load().OnInputLine("/map trigger [[ ]]");

            // The default "┌" start no longer opens a map; "[[" opens one, the "]]" line closes
            // it, and all three of those lines are hidden.
            Assert.Equal(new[] { false, true, true, true, false }, Receive("┌─ ─┘", "[[", "x", "]]", "y"));
            Assert.Equal("[[\u001Efalse", _client.Settings["startTriggers"]);
        }

        [Fact]
        public void Stretch_SetsAllWindowsAndSavesBothFactors()
        {
            Assert.True(Load().OnInputLine("/map stretch 1.5 0.8"));

            // Stretch goes first to the main terminal, then the window, then the dashboard, and
            // both factors are saved as typed.
            Assert.Equal(new[] { "/fontstretch 1.5 0.8", "/window {Map} /fontstretch 1.5 0.8", "font stretch Map/MapOutput: 1.5 0.8" }, _client.Calls.Take(3));
            Assert.Equal("1.5", _client.Settings["stretchX"]);
            Assert.Equal("0.8", _client.Settings["stretchY"]);
        }

        [Fact]
        public void UseWindow_Off_StopsWindowOutputAndOpen()
        {
            Load().OnInputLine("/map usewindow off");
            _client.Calls.Clear();
            Receive("┌─", "─┘");
            _plugin.OnInputLine("/map open");

            Assert.DoesNotContain(_client.Calls, c => c.StartsWith("window ") || c.StartsWith("/window"));
            // Opening with window output off prints a notice instead of touching the window.
            Assert.Equal("/showme {MapPlugin: Window output is disabled. Use '/map usewindow' to enable it.}", _client.Calls[^1]);
        }

        [Fact]
        public void Help_Open_And_Size_PrintWithoutSaving()
        {
            Load().OnInputLine("/map setwindow Overview");
            // Clearing the store here lets the last assertion show that help, open and size save
            // nothing.
            _client.Settings.Clear();
            _client.Calls.Clear();

            Assert.True(_plugin.OnInputLine("/map help"));
            Assert.Contains(_client.Calls, c => c.StartsWith("/showme {| Target Window    | Overview "));
            var helpLines = _client.Calls.Count;
            // The command word is matched regardless of case and "?" gives the same help, so the
            // log doubles exactly.
            Assert.True(_plugin.OnInputLine("/MAP ?"));
            Assert.Equal(2 * helpLines, _client.Calls.Count);

            Assert.True(_plugin.OnInputLine("/map open"));
            // open writes to the window chosen by setwindow, not the default Map.
            Assert.Equal("/window {Overview} /showme {--- Map Window Initialized ---}", _client.Calls[^1]);

            Assert.True(_plugin.OnInputLine("/map size"));
            // The size table lists the thresholds by number; the fourth default is 120 characters
            // at size 8.
            Assert.Contains("/showme {|   4   |    120    |     8      |}", _client.Calls);
            Assert.Empty(_client.Settings);
        }

        [Fact]
        public void Options_ReportCurrentValuesAndSetOptionAppliesAndSaves()
        {
            Load();
            Assert.Equal("Map", Options(_plugin)["window"]);
            Assert.Equal("32:18,50:14,80:10,120:8", Options(_plugin)["thresholds"]);

            _plugin.SetOption("window", "Overview");
            // The dialog sends plain "|"-separated texts. The store keeps them as sent, while the
            // options report the encoded form with each must-end-the-line flag false.
            _plugin.SetOption("startTriggers", "[[|<<");
            // "<<" now opens a map and the default "┘" end still closes it, so the map lands in
            // the Overview window.
            Receive("<<", "─┘");

            Assert.Equal("Overview", _client.Settings["window"]);
            Assert.Equal("[[|<<", _client.Settings["startTriggers"]);
            Assert.Equal("[[\u001Efalse\u001F<<\u001Efalse", Options(_plugin)["startTriggers"]);
            Assert.Contains(_client.Calls, c => c.StartsWith("window Overview: <<"));
        }

        [Fact]
        public void Options_BooleansSavedByTheDialogLoadAgain()
        {
            Load();
            // The dialog sends capitalised booleans, and a new instance loading from the same
            // store must read them back.
            _plugin.SetOption("autoClear", "True");
            _plugin.SetOption("hideFromMain", "False");

            var reloaded = new MapPluginInstance();
            reloaded.OnLoad(_client);

            var options = Options(reloaded);
            Assert.Equal("True", options["autoClear"]);
            Assert.Equal("False", options["hideFromMain"]);
        }

        [Fact]
        public void Input_ThatIsNoMapCommand_IsLeftToTheClient()
        {
            // A slash command that is not /map is returned unhandled and produces no output.
            Assert.False(Load().OnInputLine("/say hello"));
            Assert.Empty(_client.Calls);
        }

        [Fact]
        public void EndTrigger_ThatMustEndTheLine_DoesNotCloseMidLine()
        {
            Load();

            // "└─┘ not here" holds the end marker but does not end with it, so capture goes on
            // until "└──┘".
            Assert.Equal(new[] { true, true, true, false }, Receive("┌──┐", "└─┘ not here", "└──┘", "after"));
            Assert.Single(_client.Calls, c => c.StartsWith("window Map: ┌──┐"));
        }

        [Fact]
        public void Capture_WithoutEndTrigger_StopsAfterMaxLines()
        {
            Load();
            // A start line followed by 250 lines, with no end marker.
            var shown = Receive(new[] { "┌─" }.Concat(Enumerable.Repeat("│", 250)).ToArray());

            // The start line plus 200 more are captured and hidden; the last 50 reach the main
            // terminal.
            Assert.Equal(201, shown.Count(h => h));
            var window = Assert.Single(_client.Calls, c => c.StartsWith("window Map: "));
            // Splitting on '\n' counts lines whether Environment.NewLine is "\n" or "\r\n".
            Assert.Equal(201, window.Split('\n').Length);
        }

        [Theory]
        [InlineData("/map trigger onlyone")]
        [InlineData("/map stretch x 1")]
        [InlineData("/map size2 x 10")]
        [InlineData("/map setwindow ")]
        public void MalformedCommand_ChangesAndSavesNothing(string input)
        {
            var before = Load().GetOptions().Select(o => o.CurrentValue).ToList();

            // Even malformed, each /map command is handled, so it never goes to the MUD; yet no
            // call is made, not even a message, and no option value changes.
            Assert.True(_plugin.OnInputLine(input));

            Assert.Empty(_client.Settings);
            Assert.Empty(_client.Calls);
            Assert.Equal(before, _plugin.GetOptions().Select(o => o.CurrentValue));
        }
    }
}
