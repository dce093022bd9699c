namespace LogTool.Model.InputEx
{
    /// <summary>
    /// Shown as a check box on Value.
    /// </summary>
    public class CheckBoxEx : InputItem
    {
    }

    /// <summary>
    /// Shows Value without letting it be edited.
    /// </summary>
    public class ReadOnlyEx : InputItem
    {
    }
}
