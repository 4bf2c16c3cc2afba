/*
 * A named group of form fields, stored by Form under its name.
 */
namespace RobHttpLib.DRAVEVIO.Robotics.Client.State.Xhtml.Forms
{
    public class FieldSet : FormFieldCollection
    {
        public string Name { get; set; }

        public FieldSet(string name)
        {
            Name = name;
        }
    }
}
