using LightJSON;

namespace LanmeRo.Misc
{
    /// <summary>
    /// One action of a console item (Phone_Action): its label and the command sent when it is
    /// chosen.
    /// </summary>
    public class ItemAction
    {
        public string title;
        public JSON command;

        public ItemAction(JSON action)
        {
            title = action.GetFieldAsString("title", string.Empty);
            command = JSONParseHelper.GetActionCommand(action);
        }
    }
}
