/*
 * Turns a showMessage element into an action whose Execute hands its text to Controller.ShowStatus
 * and reports success.
 */
using System.Xml.Linq;

namespace VelbeDor.Updater.Actions
{
    /// <summary>
    /// &lt;showMessage text=".."/&gt;: shows its text as the updater's status at the end of the update.
    /// </summary>
    internal class ShowMessageAction : UpdateAction
    {
        internal string Text { get; set; }

        internal static ShowMessageAction CreateFromXML(XElement elem)
        {
            // A missing text attribute throws NullReferenceException when the manifest is read.
            return new ShowMessageAction() { Text = elem.Attribute("text").Value };
        }

        public override string ToString()
        {
            return "Message: " + Text;
        }

        /// <summary>
        /// Has nothing to resolve, unlike ExecutableAction.Validate.
        /// </summary>
        internal void Validate(Manifest mf)
        {
        }

        internal override bool TestReady()
        {
            ShouldExecute = true;
            return ShouldExecute;
        }

        internal override bool Execute()
        {
            Controller.ShowStatus(Text);
            IsExecuted = true;
            return true;
        }
    }
}
