/*
 * Kinds of form field; Form checks for FILE to decide on file upload.
 */
namespace RobHttpLib.DRAVEVIO.Robotics.Client.State.Xhtml.Forms
{
    public enum FormFieldType {TEXT, SELECT, BUTTON, SUBMIT, PASSWORD, FILE, HIDDEN, RADIO, CHECKBOX };
}
