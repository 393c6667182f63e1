using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Linq;
using MudBringer.PluginAPI;

namespace MapPlugin
{
    public class MapPluginInstance : IMudPlugin, IConfigurablePlugin
    {
        private bool _isCapturingMap = false;
        
        // Settings
        private string _targetWindow = "Map";
        private List<TriggerEntry> _startTriggers = new List<TriggerEntry> { new TriggerEntry("┌─", false) };
        private List<TriggerEntry> _endTriggers = new List<TriggerEntry> { new TriggerEntry("─┘", true) };
        private bool _hideFromMain = true;
        private string _targetDashboard = "Map";
        private string _targetTextBox = "MapOutput";
        private bool _useWindow = true;
        private bool _useDashboard = true;
        
        private StringBuilder _mapBuffer = new StringBuilder();
        private int _mapMaxWidth = 0;
        private int _mapLineCount = 0;
        private const int MaxMapLines = 200;
        
        private record TriggerEntry(string Text, bool RequiresEol);

        // Font Scaling Configuration
        private class FontSizeThreshold
        {
            public int CharCount { get; set; }
            public int FontSize { get; set; }
        }
        
        private FontSizeThreshold[] _thresholds = new FontSizeThreshold[]
        {
            new FontSizeThreshold { CharCount = 32, FontSize = 18 },
            new FontSizeThreshold { CharCount = 50, FontSize = 14 },
            new FontSizeThreshold { CharCount = 80, FontSize = 10 },
            new FontSizeThreshold { CharCount = 120, FontSize = 8 }
        };

        private int _currentFontSize = -1;
        private bool _autoClear = false;

        private IMudClient? _client;

        public string Name => "MapPlugin";
        public string Version => "1.5";

        public void OnLoad(IMudClient client)
        {
            _client = client;
            
            var autoClearSaved = _client.GetPluginSetting("autoClear");
            if (autoClearSaved != null) _autoClear = autoClearSaved.Equals("true", StringComparison.OrdinalIgnoreCase);

            // Load saved UI settings
            var hideSaved = _client.GetPluginSetting("hideFromMain");
            if (hideSaved != null) _hideFromMain = hideSaved.Equals("true", StringComparison.OrdinalIgnoreCase);
            
            var windowSaved = _client.GetPluginSetting("window");
            if (!string.IsNullOrEmpty(windowSaved)) _targetWindow = windowSaved;
            
            var dashboardSaved = _client.GetPluginSetting("MapDashboard");
            if (!string.IsNullOrEmpty(dashboardSaved)) _targetDashboard = dashboardSaved;
            
            var textBoxSaved = _client.GetPluginSetting("MapTextBox");
            if (!string.IsNullOrEmpty(textBoxSaved)) _targetTextBox = textBoxSaved;
            
            var useWindowSaved = _client.GetPluginSetting("useWindow");
            if (useWindowSaved != null) _useWindow = useWindowSaved.Equals("true", StringComparison.OrdinalIgnoreCase);

            var startTriggersSaved = _client.GetPluginSetting("startTriggers");
            if (!string.IsNullOrEmpty(startTriggersSaved))
            {
                _startTriggers = ParseTriggerList(startTriggersSaved, defaultEol: false);
            }
            else
            {
                var startTriggerSaved = _client.GetPluginSetting("startTrigger");
                if (!string.IsNullOrEmpty(startTriggerSaved))
                    _startTriggers = new List<TriggerEntry> { new TriggerEntry(startTriggerSaved, false) };
            }

            var endTriggersSaved = _client.GetPluginSetting("endTriggers");
            if (!string.IsNullOrEmpty(endTriggersSaved))
            {
                _endTriggers = ParseTriggerList(endTriggersSaved, defaultEol: true);
            }
            else
            {
                var endTriggerSaved = _client.GetPluginSetting("endTrigger");
                if (!string.IsNullOrEmpty(endTriggerSaved))
                    _endTriggers = new List<TriggerEntry> { new TriggerEntry(endTriggerSaved, true) };
            }
                
            var useDashboardSaved = _client.GetPluginSetting("useDashboard");
            if (useDashboardSaved != null) _useDashboard = useDashboardSaved.Equals("true", StringComparison.OrdinalIgnoreCase);
                
            var thresholdsSaved = _client.GetPluginSetting("thresholds");
            if (!string.IsNullOrEmpty(thresholdsSaved))
            {
                try
                {
                    var parts = thresholdsSaved.Split(',', StringSplitOptions.RemoveEmptyEntries);
                    for (int i = 0; i < parts.Length && i < _thresholds.Length; i++)
                    {
                        var pair = parts[i].Split(':');
                        if (pair.Length == 2)
                        {
                            _thresholds[i].CharCount = int.Parse(pair[0]);
                            _thresholds[i].FontSize = int.Parse(pair[1]);
                        }
                    }
                }
                catch { }
            }

            var stretchXSaved = _client.GetPluginSetting("stretchX");
            var stretchYSaved = _client.GetPluginSetting("stretchY");
            if (!string.IsNullOrEmpty(stretchXSaved) && !string.IsNullOrEmpty(stretchYSaved))
            {
                if (double.TryParse(stretchXSaved, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out double sx) &&
                    double.TryParse(stretchYSaved, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out double sy))
                {
                    _client.SendText($"/fontstretch {stretchXSaved} {stretchYSaved}");
                    if (_useWindow) _client.SendText($"/window {{{_targetWindow}}} /fontstretch {stretchXSaved} {stretchYSaved}");
                    if (_useDashboard) _client.SetDashboardTextBoxFontStretch(_targetDashboard, _targetTextBox, sx, sy);
                }
            }
            
            _client.SendText($"/showme {{MapPlugin v{Version} Loaded! Routing map data to the '{_targetWindow}' window.}}");
            _client.SendText($"/showme {{Use '/map open' to ensure the window is created.}}");
            
            _client.SendText("/showme {Current start triggers: " + string.Join(", ", _startTriggers) + "}");
            _client.SendText("/showme {Current end triggers: " + string.Join(", ", _endTriggers) + "}");
            _client.SendText($"/showme {{Use '/map hide' to toggle hiding the map in the main terminal. Currently: {(_hideFromMain ? "Hiding" : "Showing")}}}");
            _client.SendText($"/showme {{Use '/map size' to view and configure dynamic font scaling thresholds.}}");
            _client.SendText($"/showme {{Use '/map clear' to toggle auto-clearing the window for each new map. Currently: {(_autoClear ? "ON" : "OFF")}}}");
        }

        public void OnUnload() { }
        public void OnConnected() { }
        public void OnDisconnected() { }
        public void OnProfileLoaded(string profileName) { }

        public bool OnReceivedTextLine(string line, string ansiLine)
        {
            // 1. Detect the start of the map
            if (!_isCapturingMap)
            {
                bool isStart = false;
                foreach (var trigger in _startTriggers)
                {
                    if (!string.IsNullOrEmpty(trigger.Text) && line.Contains(trigger.Text))
                    {
                        isStart = true;
                        break;
                    }
                }

                if (isStart)
                {
                    _isCapturingMap = true;
                    _mapBuffer.Clear();
                    _mapMaxWidth = 0;
                    _mapLineCount = 0;
                    
                    if (_autoClear)
                    {
                        // Clear window
                        if (_useWindow) _client?.SendText($"/window {{{_targetWindow}}} /clearscreen");
                        
                        // Clear dashboard
                        if (_useDashboard)
                        {
                            _client?.ClearDashboardTextBox(_targetDashboard, _targetTextBox);
                        }
                    }
                }
            }

            // 2. Capture lines while in map mode
            if (_isCapturingMap)
            {
                _mapLineCount++;
                bool isEnd = false;
                
                foreach (var trigger in _endTriggers)
                {
                    if (string.IsNullOrEmpty(trigger.Text)) continue;
                    if (line.Contains(trigger.Text))
                    {
                        if (trigger.RequiresEol)
                        {
                            if (line.TrimEnd().EndsWith(trigger.Text, StringComparison.Ordinal))
                            {
                                isEnd = true;
                                break;
                            }
                        }
                        else
                        {
                            isEnd = true;
                            break; // Instant close, no need to check other triggers!
                        }
                    }
                }
                
                // Safety fallback to prevent endless capture if the end trigger is missing
                if (_mapLineCount > MaxMapLines)
                {
                    isEnd = true;
                }

                // Save to buffer
                _mapBuffer.AppendLine(ansiLine);
                _mapMaxWidth = Math.Max(_mapMaxWidth, line.Length);

                // 3. Handle the end of the map
                if (isEnd)
                {
                    _isCapturingMap = false;
                    
                    // Determine optimal font size based on dynamic thresholds
                    int targetFontSize = _thresholds[_thresholds.Length - 1].FontSize;
                    for (int i = 0; i < _thresholds.Length - 1; i++)
                    {
                        if (_mapMaxWidth <= _thresholds[i].CharCount)
                        {
                            targetFontSize = _thresholds[i].FontSize;
                            break;
                        }
                    }

                    if (targetFontSize != _currentFontSize)
                    {
                        if (_useWindow) _client?.SendText($"/window {{{_targetWindow}}} {{@FontSize({targetFontSize})}}");
                        if (_useDashboard) _client?.SetDashboardTextBoxFontSize(_targetDashboard, _targetTextBox, targetFontSize);
                        _currentFontSize = targetFontSize;
                    }

                    string outputMap = _mapBuffer.ToString().Trim('\r', '\n');

                    try
                    {
                        int firstLineEnd = outputMap.IndexOf('\n');
                        var firstLine = firstLineEnd < 0 ? outputMap : outputMap.Substring(0, firstLineEnd);
                        int leadSpaces = 0;
                        for (int si = 0; si < firstLine.Length; si++)
                        {
                            if (firstLine[si] == ' ') leadSpaces++;
                            else if (firstLine[si] == '\x1b')
                            {
                                while (si < firstLine.Length && firstLine[si] != 'm') si++;
                            }
                            else break;
                        }
                        var ts = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                        var payload = "{\"sessionId\":\"b20a56\",\"timestamp\":" + ts + ",\"location\":\"MapPlugin.OnReceivedTextLine\",\"message\":\"map flush to dashboard\",\"hypothesisId\":\"B\",\"runId\":\"pre-fix\",\"data\":{" +
                            "\"dash\":\"" + (_targetDashboard ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"," +
                            "\"box\":\"" + (_targetTextBox ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"," +
                            "\"useDash\":" + (_useDashboard ? "true" : "false") + "," +
                            "\"hideFromMain\":" + (_hideFromMain ? "true" : "false") + "," +
                            "\"mapLines\":" + _mapLineCount + "," +
                            "\"maxWidthPlain\":" + _mapMaxWidth + "," +
                            "\"fontSize\":" + targetFontSize + "," +
                            "\"firstLeadSpaces\":" + leadSpaces + "," +
                            "\"firstLen\":" + firstLine.Length + "}}\n";
                        File.AppendAllText(@"c:\Code\MudBringer\debug-b20a56.log", payload);
                    }
                    catch { }

                    // Send to target window
                    if (_useWindow) _client?.SendToWindow(_targetWindow, outputMap);

                    // Send to dashboard text box
                    if (_useDashboard)
                    {
                        if (_autoClear)
                        {
                            _client?.ClearDashboardTextBox(_targetDashboard, _targetTextBox);
                        }
                        _client?.WriteToDashboardTextBox(_targetDashboard, _targetTextBox, outputMap);
                    }
                }

                // 4. ONLY hide it from main terminal if the setting is true
                return _hideFromMain;
            }

            // Let the main plugin handle it normally if we aren't capturing a map
            return false;
        }

        public bool OnInputLine(string input)
        {
            if (input.Equals("/map hide", StringComparison.OrdinalIgnoreCase))
            {
                _hideFromMain = !_hideFromMain;
                _client?.SetPluginSetting("hideFromMain", _hideFromMain.ToString().ToLower());
                _client?.SendText($"/showme {{MapPlugin: Hiding map from main terminal is now: {(_hideFromMain ? "ON" : "OFF")}}}");
                return true;
            }
            else if (input.StartsWith("/map trigger ", StringComparison.OrdinalIgnoreCase))
            {
                var parts = input.Substring(13).Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length >= 2)
                {
                    _startTriggers = new List<TriggerEntry> { new TriggerEntry(parts[0], false) };
                    _endTriggers = new List<TriggerEntry> { new TriggerEntry(parts[1], true) };
                    _client?.SetPluginSetting("startTriggers", SerializeTriggerList(_startTriggers));
                    _client?.SetPluginSetting("endTriggers", SerializeTriggerList(_endTriggers));
                    _client?.SendText($"/showme {{MapPlugin triggers updated. Start: '{parts[0]}', End: '{parts[1]}'}}");
                }
                return true;
            }
            else if (input.StartsWith("/map stretch ", StringComparison.OrdinalIgnoreCase))
            {
                var parts = input.Substring(13).Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length >= 2 && 
                    double.TryParse(parts[0], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out double sx) &&
                    double.TryParse(parts[1], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out double sy))
                {
                    _client?.SetPluginSetting("stretchX", sx.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    _client?.SetPluginSetting("stretchY", sy.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    _client?.SendText($"/fontstretch {sx.ToString(System.Globalization.CultureInfo.InvariantCulture)} {sy.ToString(System.Globalization.CultureInfo.InvariantCulture)}");
                    if (_useWindow) _client?.SendText($"/window {{{_targetWindow}}} /fontstretch {sx.ToString(System.Globalization.CultureInfo.InvariantCulture)} {sy.ToString(System.Globalization.CultureInfo.InvariantCulture)}");
                    if (_useDashboard) _client?.SetDashboardTextBoxFontStretch(_targetDashboard, _targetTextBox, sx, sy);
                    _client?.SendText($"/showme {{MapPlugin: Set font stretch to {sx}x width, {sy}x height on all windows.}}");
                }
                return true;
            }
            else if (input.StartsWith("/map setwindow ", StringComparison.OrdinalIgnoreCase))
            {
                var val = input.Substring(15).Trim();
                if (!string.IsNullOrEmpty(val))
                {
                    _targetWindow = val;
                    _client?.SetPluginSetting("window", _targetWindow);
                    _client?.SendText($"/showme {{MapPlugin: Target window updated to '{_targetWindow}'}}");
                }
                return true;
            }
            else if (input.StartsWith("/map setdashboard ", StringComparison.OrdinalIgnoreCase))
            {
                var val = input.Substring(18).Trim();
                if (!string.IsNullOrEmpty(val))
                {
                    _targetDashboard = val;
                    _client?.SetPluginSetting("MapDashboard", _targetDashboard);
                    _client?.SendText($"/showme {{MapPlugin: Target dashboard updated to '{_targetDashboard}'}}");
                }
                return true;
            }
            else if (input.StartsWith("/map settextbox ", StringComparison.OrdinalIgnoreCase))
            {
                var val = input.Substring(16).Trim();
                if (!string.IsNullOrEmpty(val))
                {
                    _targetTextBox = val;
                    _client?.SetPluginSetting("MapTextBox", _targetTextBox);
                    _client?.SendText($"/showme {{MapPlugin: Target textbox updated to '{_targetTextBox}'}}");
                }
                return true;
            }
            else if (input.StartsWith("/map usewindow", StringComparison.OrdinalIgnoreCase))
            {
                var parts = input.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length >= 3)
                {
                    var val = parts[2].ToLower();
                    if (val == "on" || val == "true" || val == "1") _useWindow = true;
                    else if (val == "off" || val == "false" || val == "0") _useWindow = false;
                    else _useWindow = !_useWindow;
                }
                else
                {
                    _useWindow = !_useWindow;
                }
                _client?.SetPluginSetting("useWindow", _useWindow.ToString().ToLower());
                _client?.SendText($"/showme {{MapPlugin: Window output is now: {(_useWindow ? "ON" : "OFF")}}}");
                return true;
            }
            else if (input.StartsWith("/map usedashboard", StringComparison.OrdinalIgnoreCase))
            {
                var parts = input.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length >= 3)
                {
                    var val = parts[2].ToLower();
                    if (val == "on" || val == "true" || val == "1") _useDashboard = true;
                    else if (val == "off" || val == "false" || val == "0") _useDashboard = false;
                    else _useDashboard = !_useDashboard;
                }
                else
                {
                    _useDashboard = !_useDashboard;
                }
                _client?.SetPluginSetting("useDashboard", _useDashboard.ToString().ToLower());
                _client?.SendText($"/showme {{MapPlugin: Dashboard output is now: {(_useDashboard ? "ON" : "OFF")}}}");
                return true;
            }
            else if (input.Equals("/map help", StringComparison.OrdinalIgnoreCase) || input.Equals("/map ?", StringComparison.OrdinalIgnoreCase))
            {
                string titleStr = $"MapPlugin v{Version} Settings";
                int W = 57; // Internal width of the box
                int pad = (W - titleStr.Length) / 2;
                string formattedTitle = titleStr.PadLeft(titleStr.Length + pad).PadRight(W);

                _client?.SendText("/showme {+---------------------------------------------------------+}");
                _client?.SendText($"/showme {{|{formattedTitle}|}}");
                _client?.SendText("/showme {+---------------------------------------------------------+}");
                _client?.SendText("/showme {| Setting          | Value                                |}");
                _client?.SendText("/showme {+------------------+--------------------------------------+}");
                _client?.SendText($"/showme {{| Target Window    | {_targetWindow.PadRight(36)} |}}");
                _client?.SendText($"/showme {{| Use Window      | {(_useWindow ? "ON" : "OFF").PadRight(36)} |}}");
                _client?.SendText($"/showme {{| Target Dashboard | {_targetDashboard.PadRight(36)} |}}");
                _client?.SendText($"/showme {{| Target TextBox   | {_targetTextBox.PadRight(36)} |}}");
                _client?.SendText($"/showme {{| Use Dashboard   | {(_useDashboard ? "ON" : "OFF").PadRight(36)} |}}");
                _client?.SendText($"/showme {{| Hide From Main  | {(_hideFromMain ? "ON" : "OFF").PadRight(36)} |}}");
                _client?.SendText($"/showme {{| Auto-Clear      | {(_autoClear ? "ON" : "OFF").PadRight(36)} |}}");
                _client?.SendText($"/showme {{| Start Triggers   | {string.Join(",", _startTriggers).PadRight(36)} |}}");
                _client?.SendText($"/showme {{| End Triggers     | {string.Join(",", _endTriggers).PadRight(36)} |}}");
                _client?.SendText("/showme {+------------------+--------------------------------------+}");
                _client?.SendText("/showme {Commands: /map [help|?|usewindow|usedashboard|hide|clear|open]}");
                _client?.SendText("/showme {          /map [setwindow|setdashboard|settextbox] value}");
                _client?.SendText("/showme {          /map size (view/edit scaling thresholds)}");
                
                return true;
            }
            else if (input.Equals("/map open", StringComparison.OrdinalIgnoreCase))
            {
                if (_useWindow)
                    _client?.SendText($"/window {{{_targetWindow}}} /showme {{--- Map Window Initialized ---}}");
                else
                    _client?.SendText($"/showme {{MapPlugin: Window output is disabled. Use '/map usewindow' to enable it.}}");
                return true;
            }
            else if (input.Equals("/map clear", StringComparison.OrdinalIgnoreCase))
            {
                _autoClear = !_autoClear;
                _client?.SetPluginSetting("autoClear", _autoClear.ToString().ToLower());
                _client?.SendText($"/showme {{MapPlugin: Auto-clearing the map window is now: {(_autoClear ? "ON" : "OFF")}}}");
                return true;
            }
            else if (input.Equals("/map size", StringComparison.OrdinalIgnoreCase))
            {
                _client?.SendText("/showme {+------- Map Size Thresholds -------+}");
                _client?.SendText("/showme {| Index | Max Chars | Font Size  |}");
                _client?.SendText("/showme {+-------+-----------+------------+}");
                for (int i = 0; i < _thresholds.Length; i++)
                {
                    _client?.SendText($"/showme {{|   {i + 1}   |    {_thresholds[i].CharCount.ToString().PadRight(6)} |     {_thresholds[i].FontSize.ToString().PadRight(6)} |}}");
                }
                _client?.SendText("/showme {+-------+-----------+------------+}");
                _client?.SendText("/showme {Use '/map size[1-4] <chars> <size>' to update settings.}");
                return true;
            }
            else
            {
                // Handle specific size adjustments: /map size1 32 18
                for (int i = 0; i < _thresholds.Length; i++)
                {
                    string prefix = $"/map size{i + 1} ";
                    if (input.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                    {
                        var parts = input.Substring(prefix.Length).Split(' ', StringSplitOptions.RemoveEmptyEntries);
                        if (parts.Length >= 2 && 
                            int.TryParse(parts[0], out int charCount) && 
                            int.TryParse(parts[1], out int fontSize))
                        {
                            _thresholds[i].CharCount = charCount;
                            _thresholds[i].FontSize = fontSize;
                            
                            string serialized = string.Join(",", _thresholds.Select(t => $"{t.CharCount}:{t.FontSize}"));
                            _client?.SetPluginSetting("thresholds", serialized);
                            _client?.SendText($"/showme {{MapPlugin: Threshold {i + 1} updated: Width >= {charCount} chars -> Font {fontSize}}}");
                        }
                        return true;
                    }
                }
            }
            
            return false;
        }

        private static string SerializeTriggerList(List<TriggerEntry> list)
        {
            return string.Join("\u001F", list.Select(t => t.Text + "\u001E" + t.RequiresEol.ToString().ToLower()));
        }

        private static List<TriggerEntry> ParseTriggerList(string raw, bool defaultEol = false)
        {
            var list = new List<TriggerEntry>();
            var items = raw.Split('\u001F', StringSplitOptions.RemoveEmptyEntries);
            foreach (var item in items)
            {
                var sepIndex = item.IndexOf('\u001E');
                if (sepIndex >= 0)
                {
                    var text = item.Substring(0, sepIndex);
                    bool requiresEol;
                    if (!bool.TryParse(item.Substring(sepIndex + 1), out requiresEol))
                        requiresEol = defaultEol;
                    list.Add(new TriggerEntry(text, requiresEol));
                }
                else
                {
                    // Fallback for older pipe-separated format
                    var subItems = item.Split('|', StringSplitOptions.RemoveEmptyEntries);
                    foreach (var sub in subItems)
                        list.Add(new TriggerEntry(sub, defaultEol));
                }
            }
            return list;
        }

        public IEnumerable<PluginOption> GetOptions()
        {
            yield return new PluginOption
            {
                Key = "header1",
                DisplayName = "General Routing",
                Type = PluginOptionType.Separator
            };

            yield return new PluginOption
            {
                Key = "hideFromMain",
                DisplayName = "Hide Map from Main",
                Description = "Don't show map lines in the main terminal.",
                Type = PluginOptionType.Boolean,
                DefaultValue = "true",
                CurrentValue = _hideFromMain.ToString()
            };

            yield return new PluginOption
            {
                Key = "autoClear",
                DisplayName = "Auto-Clear Target",
                Description = "Clear the target window/dashboard before each new map block.",
                Type = PluginOptionType.Boolean,
                DefaultValue = "false",
                CurrentValue = _autoClear.ToString()
            };

            yield return new PluginOption
            {
                Key = "header2",
                DisplayName = "Window Target",
                Type = PluginOptionType.Separator
            };

            yield return new PluginOption
            {
                Key = "useWindow",
                DisplayName = "Enable Window Output",
                Description = "Route map lines to a dedicated pop-out window.",
                Type = PluginOptionType.Boolean,
                DefaultValue = "true",
                CurrentValue = _useWindow.ToString()
            };

            yield return new PluginOption
            {
                Key = "window",
                DisplayName = "Target Window Name",
                Description = "The name of the window to route to.",
                Type = PluginOptionType.String,
                DefaultValue = "Map",
                CurrentValue = _targetWindow
            };

            yield return new PluginOption
            {
                Key = "header3",
                DisplayName = "Dashboard Target",
                Type = PluginOptionType.Separator
            };

            yield return new PluginOption
            {
                Key = "useDashboard",
                DisplayName = "Enable Dashboard Output",
                Description = "Route map lines to a Dashboard text box.",
                Type = PluginOptionType.Boolean,
                DefaultValue = "true",
                CurrentValue = _useDashboard.ToString()
            };

            yield return new PluginOption
            {
                Key = "MapDashboard",
                DisplayName = "Target Dashboard",
                Description = "The name of the Dashboard containing the text box.",
                Type = PluginOptionType.String,
                DefaultValue = "Map",
                CurrentValue = _targetDashboard
            };

            yield return new PluginOption
            {
                Key = "MapTextBox",
                DisplayName = "Target TextBox",
                Description = "The name of the TextBox element inside the Dashboard.",
                Type = PluginOptionType.String,
                DefaultValue = "MapOutput",
                CurrentValue = _targetTextBox
            };

            yield return new PluginOption
            {
                Key = "header4",
                DisplayName = "Map Detection Triggers",
                Type = PluginOptionType.Separator
            };

            yield return new PluginOption
            {
                Key = "startTriggers",
                DisplayName = "Start Triggers",
                Description = "Strings that mark the top border of the map.",
                Type = PluginOptionType.TriggerList,
                DefaultValue = "┌─\u001Efalse",
                CurrentValue = SerializeTriggerList(_startTriggers)
            };

            yield return new PluginOption
            {
                Key = "endTriggers",
                DisplayName = "End Triggers",
                Description = "Strings that mark the bottom border of the map. 'Ends with newline' checked means the trigger must be at the end of the line.",
                Type = PluginOptionType.TriggerList,
                DefaultValue = "─┘\u001Etrue",
                CurrentValue = SerializeTriggerList(_endTriggers)
            };

            yield return new PluginOption
            {
                Key = "header5",
                DisplayName = "Dynamic Font Scaling",
                Type = PluginOptionType.Separator
            };

            yield return new PluginOption
            {
                Key = "thresholds",
                DisplayName = "Size Thresholds",
                Description = "Comma-separated list of max-width vs font-size. Format: Width:Size (e.g. 32:18,50:14)",
                Type = PluginOptionType.String,
                DefaultValue = "32:18,50:14,80:10,120:8",
                CurrentValue = string.Join(",", _thresholds.Select(t => $"{t.CharCount}:{t.FontSize}"))
            };
        }

        public void SetOption(string key, string value)
        {
            switch (key)
            {
                case "hideFromMain":
                    _hideFromMain = bool.TryParse(value, out var h) ? h : _hideFromMain;
                    break;
                case "autoClear":
                    _autoClear = bool.TryParse(value, out var a) ? a : _autoClear;
                    break;
                case "useWindow":
                    _useWindow = bool.TryParse(value, out var uw) ? uw : _useWindow;
                    break;
                case "useDashboard":
                    _useDashboard = bool.TryParse(value, out var ud) ? ud : _useDashboard;
                    break;
                case "window":
                    _targetWindow = value;
                    break;
                case "MapDashboard":
                    _targetDashboard = value;
                    break;
                case "MapTextBox":
                    _targetTextBox = value;
                    break;
                case "startTriggers":
                    _startTriggers = ParseTriggerList(value);
                    break;
                case "endTriggers":
                    _endTriggers = ParseTriggerList(value, defaultEol: true);
                    break;
                case "thresholds":
                    try
                    {
                        var parts = value.Split(',', StringSplitOptions.RemoveEmptyEntries);
                        for (int i = 0; i < parts.Length && i < _thresholds.Length; i++)
                        {
                            var pair = parts[i].Split(':');
                            if (pair.Length == 2)
                            {
                                _thresholds[i].CharCount = int.Parse(pair[0]);
                                _thresholds[i].FontSize = int.Parse(pair[1]);
                            }
                        }
                    }
                    catch { }
                    break;
            }
            _client?.SetPluginSetting(key, value);
        }
    }
}
