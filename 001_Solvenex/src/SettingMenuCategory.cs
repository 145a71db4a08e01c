namespace Solvenex
{
    /// <summary>
    /// The rows of the settings menu, in the order of GameSettingUI's menu_list and its name list;
    /// save must follow resolution directly.
    /// </summary>
    public enum SettingMenuCategory
    {
        music,
        sound,
        mic,
        openMic,
        receiveVoice,
        shake,
        combo,
        dialog,
        vsync,
        crossplay,
        language,
        resolution,
        save,
        exit,
        delete_memory
    }
}
