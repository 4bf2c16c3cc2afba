using RobHttpLib.DRAVEVIO.Robotics.Client.State.Xhtml.Forms;

namespace RobHttpLib.DRAVEVIO.Robotics.Client.State.Xhtml
{
    /// <summary>Represents a parsed Xhtml state page containing Forms</summary>
    public class FormResourceState : State
    {
        /// <summary>
        /// Null until SetFormCollection is called; GetForm then throws.
        /// </summary>
        private FormCollection forms;

        public void SetFormCollection(FormCollection forms)
        {
            this.forms = forms;
        }

        /// <summary>
        /// Get the FormCollection for this resource state.
        /// </summary>
        /// <returns>The FormCollection for this resource state.</returns>
        public FormCollection GetFormCollection()
        {
            return forms;
        }

        public Form GetForm(string formName)
        {
            return forms.GetForm(formName);
        }
    }
}
