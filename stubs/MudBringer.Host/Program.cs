// Stand-in for the MudBringer client, which is not here: it loads the real MapPluginInstance, hands it a console
// IMudClient and feeds it standard input. A line that starts with '/' is typed input, any other line comes from the MUD.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.RegularExpressions;
using MapPlugin;
using MudBringer.PluginAPI;

namespace MudBringer.Host
{
    public static class Program
    {
        public static void Main()
        {
            var plugin = new MapPluginInstance();
            plugin.OnLoad(new ConsoleClient("mapplugin-settings.json"));

            string? line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.StartsWith("/"))
                {
                    if (plugin.OnInputLine(line)) continue;

                    // The client's options dialog, as two commands.
                    var words = line.Split(' ', 3);
                    if (words[0] == "/options")
                    {
                        foreach (var option in plugin.GetOptions())
                            Console.WriteLine($"[option] {option.Key} ({option.Type}): {option.CurrentValue}");
                    }
                    else if (words[0] == "/option" && words.Length == 3)
                    {
                        plugin.SetOption(words[1], words[2]);
                    }
                    else
                    {
                        Console.WriteLine($"[sent to MUD] {line}");
                    }
                }
                else if (!plugin.OnReceivedTextLine(Regex.Replace(line, "\x1b\\[[0-9;]*[A-Za-z]", ""), line))
                {
                    Console.WriteLine($"[main] {line}");
                }
            }

            plugin.OnUnload();
        }
    }

    // Prints each call of the plug-in, and keeps its settings in a file in the working folder.
    public class ConsoleClient : IMudClient
    {
        private readonly string _settingsFile;
        private readonly Dictionary<string, string> _settings = new Dictionary<string, string>();

        public ConsoleClient(string settingsFile)
        {
            _settingsFile = settingsFile;
            if (File.Exists(_settingsFile))
                _settings = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(_settingsFile)) ?? _settings;
        }

        public string? GetPluginSetting(string key) => _settings.TryGetValue(key, out var value) ? value : null;

        public void SetPluginSetting(string key, string value)
        {
            _settings[key] = value;
            File.WriteAllText(_settingsFile, JsonSerializer.Serialize(_settings));
        }

        public void SendText(string text) => Console.WriteLine($"[command] {text}");

        public void SendToWindow(string window, string text) => Console.WriteLine($"[window {window}]\n{text}");

        public void ClearDashboardTextBox(string dashboard, string textBox) => Console.WriteLine($"[dashboard {dashboard}/{textBox}] cleared");

        public void WriteToDashboardTextBox(string dashboard, string textBox, string text) => Console.WriteLine($"[dashboard {dashboard}/{textBox}] written:\n{text}");

        public void SetDashboardTextBoxFontSize(string dashboard, string textBox, int size) => Console.WriteLine($"[dashboard {dashboard}/{textBox}] font size {size}");

        public void SetDashboardTextBoxFontStretch(string dashboard, string textBox, double x, double y) => Console.WriteLine($"[dashboard {dashboard}/{textBox}] font stretch {x} x {y}");
    }
}
