/*
 * Plain data holder for one script entry: active flag, text, name, message and an optional
 * fromFormat that defaults to empty.
 */
namespace EdTrainer
{
    public class ed2ScriptElement
    {
        public bool isActive;
        public string Text;
        public string Name;
        public string message;
        public string fromFormat;
        public ed2ScriptElement(bool isActive, string Text, string Name, string message, string fromFormat = "")
        {
            this.isActive = isActive;
            this.Text = Text;
            this.Name = Name;
            this.message = message;
            this.fromFormat = fromFormat;
        }
    }
}
