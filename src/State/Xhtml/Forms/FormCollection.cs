/*
 * Stores the forms parsed from one page in a dictionary keyed by form name. It gives lookup by
 * name, a live view of all forms and a count.
 */
using System.Collections.Generic;

namespace RobHttpLib.DRAVEVIO.Robotics.Client.State.Xhtml.Forms
{
    /// <summary>
    /// Contains all forms in a Xhtml page.
    /// </summary>
    public class FormCollection
    {
        // List of forms contained in this page
        private Dictionary<string, Form> formsList = new Dictionary<string, Form>();

        public void AddForm(Form form)
        {
            // A second form with the same name replaces the first, so size counts distinct names
            // rather than form elements.
            formsList[form.Name] = (form);
        }

        public Dictionary<string,Form>.ValueCollection GetForms()
        {
            return formsList.Values;
        }
        public Form GetForm(string formName)
        {
            if (formsList.ContainsKey(formName))
            {
                return formsList[formName];
            }
            return null;
        }

        public int size()
        {
            int size = formsList.Count;

            return size;
        }
    }
}
