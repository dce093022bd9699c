using System.Collections.ObjectModel;

namespace LogTool.Model
{
    /// <summary>
    /// How an input is shown: an editable text, a check box, a plain text or a fixed value.
    /// </summary>
    public enum InputType
    {
        TextBox,
        CheckBox,
        Description,
        ReadOnly
    }

    /// <summary>
    /// One field that the user fills before the logs are collected.
    /// </summary>
    public class InputItem
    {
        public string Name { get; set; }
        public InputType Type { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// Holds InputItem or its Ex classes; the loader rebuilds each element by its Type.
    /// </summary>
    public class InputConfig
    {
        public ObservableCollection<dynamic> Inputs { get; set; } = new ObservableCollection<dynamic>();
    }
}
