// Stand-in for the plug-in API of the MudBringer client (MudBringer.PluginAPI), which is not here.
// It holds only what MapPlugin uses; the client that loads plug-ins implements IMudClient.
using System.Collections.Generic;

namespace MudBringer.PluginAPI
{
    public interface IMudPlugin
    {
        string Name { get; }
        string Version { get; }
        void OnLoad(IMudClient client);
        void OnUnload();
        void OnConnected();
        void OnDisconnected();
        void OnProfileLoaded(string profileName);

        // Returns true when the plug-in has handled the line and the main terminal must not show it.
        bool OnReceivedTextLine(string line, string ansiLine);

        // Returns true when the plug-in has handled the typed input and the client must not send it.
        bool OnInputLine(string input);
    }

    // A plug-in whose settings are shown and edited in the client's options dialog.
    public interface IConfigurablePlugin
    {
        IEnumerable<PluginOption> GetOptions();
        void SetOption(string key, string value);
    }

    public interface IMudClient
    {
        string? GetPluginSetting(string key);
        void SetPluginSetting(string key, string value);
        void SendText(string text);
        void SendToWindow(string window, string text);
        void ClearDashboardTextBox(string dashboard, string textBox);
        void WriteToDashboardTextBox(string dashboard, string textBox, string text);
        void SetDashboardTextBoxFontSize(string dashboard, string textBox, int size);
        void SetDashboardTextBoxFontStretch(string dashboard, string textBox, double x, double y);
    }

    public enum PluginOptionType
    {
        Separator,
        Boolean,
        String,
        TriggerList
    }

    public class PluginOption
    {
        public string Key { get; set; } = "";
        public string DisplayName { get; set; } = "";
        public string Description { get; set; } = "";
        public PluginOptionType Type { get; set; }
        public string DefaultValue { get; set; } = "";
        public string CurrentValue { get; set; } = "";
    }
}
