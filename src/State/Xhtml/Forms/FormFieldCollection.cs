using System;
using System.Collections.Generic;

namespace RobHttpLib.DRAVEVIO.Robotics.Client.State.Xhtml.Forms
{
    /// <summary>
    /// Contains all field sets and fields in a form
    /// </summary>
    public abstract class FormFieldCollection
    {
        /// <summary>
        /// Fields are grouped by name because a form can repeat a name, for example several
        /// checkboxes. Each group is classified by the type of its first field.
        /// </summary>
        protected Dictionary<string,List<FormField>> formFieldsMap = new Dictionary<string,List<FormField>>();

        protected FormFieldCollection() { }

        /// <summary>
        /// Adds the given FormField to this FormFieldCollection.
        /// </summary>
        /// <param name="ff">the FormField to add.</param>
        public void AddFormField(FormField ff)
        {
            // Throws on a null name; the parser drops unnamed fields before adding.
            if (!formFieldsMap.ContainsKey(ff.Name))
            {
                formFieldsMap[ff.Name] = new List<FormField>();
            }
            formFieldsMap[ff.Name].Add(ff);
        }

        /**
         * Gets the first FormField in the FormFieldCollection by the given name and of type TEXT.
         * 
         * @param name the name of the InputFormField.
         * @return the found InputFormField or null if not found.
         */
        public InputFormField GetFirstInputFormField(string name)
        {
            // Returns null when the first field of that name is not TEXT, even if a later one is.
            if (formFieldsMap.ContainsKey(name) && formFieldsMap[name][0].FieldType.Equals(FormFieldType.TEXT))
            {
                return (InputFormField)formFieldsMap[name][0];
            }
            return null;
        }
    
        /// <summary>
        /// Gets the FormFields specified in the page, not including
        /// FormField of type HIDDEN or of FieldSet.
        /// </summary>
        /// <returns>a list of FormFields.</returns>
        public List<FormField> GetFormFields()
        {
            List<FormField> fields = new List<FormField>();
            IEnumerator<string> formFieldKeys = formFieldsMap.Keys.GetEnumerator();
            while (formFieldKeys.MoveNext())
            {
                // A name is hidden or shown as a whole based on its first field, so mixed groups
                // follow that first entry.
                if (!formFieldsMap[formFieldKeys.Current][0].FieldType.Equals(FormFieldType.HIDDEN))
                {
                    fields.AddRange(formFieldsMap[formFieldKeys.Current]);
                }
            }
            return fields;
        }
        
        /// <summary>
        /// Gets all FormFields of type TEXT.
        /// </summary>
        /// <returns>a list of FormFields of type TEXT.</returns>
        public List<FormField> GetInputFormFields()
        {
            List<FormField> fields = new List<FormField>();
            IEnumerator<string> formFieldKeys = formFieldsMap.Keys.GetEnumerator();
            while (formFieldKeys.MoveNext())
            {
                if (formFieldsMap[formFieldKeys.Current][0].FieldType.Equals(FormFieldType.TEXT))
                {
                    fields.AddRange(formFieldsMap[formFieldKeys.Current]);
                }
            }
            return fields;
        }
        
        /// <summary>
        /// Gets all FormFields of type HIDDEN.
        /// </summary>
        /// <returns>a list of FormFields of type HIDDEN.</returns>
        public List<FormField> GetHiddenFormFields() {
            List<FormField> fields = new List<FormField>();
            IEnumerator<string> formFieldKeys = formFieldsMap.Keys.GetEnumerator();
            while (formFieldKeys.MoveNext())
            {
                if (formFieldsMap[formFieldKeys.Current][0].FieldType.Equals(FormFieldType.HIDDEN))
                {
                    fields.AddRange(formFieldsMap[formFieldKeys.Current]);
                }
            }
            return fields;
        }
        
        /// <summary>
        /// Gets all FormFields of type CHECKBOX.
        /// </summary>
        /// <returns>a list of FormFields of type CHECKBOX.</returns>
        public List<FormField> GetCheckboxFormFields()
        {
            List<FormField> fields = new List<FormField>();
            IEnumerator<string> formFieldKeys = formFieldsMap.Keys.GetEnumerator();
            while (formFieldKeys.MoveNext())
            {
                if (formFieldsMap[formFieldKeys.Current][0].FieldType.Equals(FormFieldType.CHECKBOX))
                {
                    fields.AddRange(formFieldsMap[formFieldKeys.Current]);
                }
            }
            return fields;
        }

         /// <summary>
        /// Gets all FormFields of type SELECT.
        /// </summary>
        /// <returns>a list of FormFields of type SELECT.</returns>
        public List<FormField> GetSelectFormFields()
        {
            List<FormField> fields = new List<FormField>();
            IEnumerator<string> formFieldKeys = formFieldsMap.Keys.GetEnumerator();
            while (formFieldKeys.MoveNext())
            {
                if (formFieldsMap[formFieldKeys.Current][0].FieldType.Equals(FormFieldType.SELECT))
                {
                    fields.AddRange(formFieldsMap[formFieldKeys.Current]);
                }
            }
            return fields;
        }
        
        /// <summary>
         /// Gets all FormFields by the given class name.
         /// </summary>
         /// <param name="className">the class name of the FormFields.</param>
         /// <returns>a list of FormFields of the specified type</returns>
        public List<FormField> GetFormFieldsWithClass(string className)
        {
            List<FormField> fields = new List<FormField>();
            IEnumerator<string> formFieldKeys = formFieldsMap.Keys.GetEnumerator();
            while (formFieldKeys.MoveNext())
            {
                List<FormField> list = formFieldsMap[formFieldKeys.Current];
                foreach(FormField f in list)
                {
                    if (f.ClassName != null && f.ClassName.Equals(className))
                    {
                        fields.Add(f);
                    }
                }
            }
            return fields;
        }
        
        /// <summary>
         /// Returns the first found FormField in this FormFieldCollection by the given name.
         /// </summary>
         /// <param name="name">the name of the FormField.</param>
         /// <returns>the first found FormField.</returns>
        public FormField GetFormField(string name)
        {
            if (formFieldsMap.ContainsKey(name))
            {
                return formFieldsMap[name][0];
            }
            return null;
        }

        /// <summary>
       /// Gets all FormFields by the given name.
       /// </summary>
       /// <param name="name">the name of the FormFields.</param>
       /// <returns>a list of FormFields of the specified type, or null if not found</returns>
        public List<FormField> GetFormFields(string name)
        {
            if (formFieldsMap.ContainsKey(name))
            {
                return formFieldsMap[name];
            }
            return null;
        }
    }

    /// <summary>
    /// FieldType is set by each subclass constructor; the parser may overwrite it for inputs.
    /// </summary>
    public abstract class FormField
    {
        public FormFieldType FieldType { get; set; }
        public string ClassName { get; set; }
        public string Name { get; set; }

        protected FormField(String name)
        {
            Name = name;
        }
    }

    public class InputFormField : FormField
    {
        public string Value { get; set; }

        public InputFormField(string name)
            : base(name)
        {
            FieldType = FormFieldType.TEXT;
        }

        public InputFormField(String name, FormFieldType type)
            : base(name)
        {
            FieldType = type;
        }
    }

    public class CheckboxFormField : FormField
    {
        public string Value { get; set; }
        public bool Checked { get; set; }

        public CheckboxFormField(string name)
            : base(name)
        {
            FieldType = FormFieldType.CHECKBOX;
        }
    }

    public class SelectFormField : FormField
    {
        private List<Option> options = new List<Option>();
      
        /// <summary>
        /// Only recorded here; SetSelectedOption still clears all other options.
        /// </summary>
        public bool Multiple { get; set; }

        public SelectFormField(string name)
            : base(name)
        {
            FieldType = FormFieldType.SELECT;
        }

        public void AddOption(Option option)
        {
            options.Add(option);
        }

        public List<string> GetAvailableOptions()
        {
            List<string> availableOptions = new List<string>();

            foreach (var option in options)
            {
                availableOptions.Add(option.Value);
            }
            return availableOptions;
        }

        public void SetSelectedOption(string value)
        {
            // Throws InvalidOptionException for a value not offered. An option parsed without a
            // value attribute has a null Value, which is compared without throwing.
            if (!GetAvailableOptions().Contains(value))
            {
                throw new InvalidOptionException(value + " not allowed");
            }
            foreach (Option o in options)
            {
                if (String.Equals(o.Value, value))
                {
                    o.SetSelected(true);
                }
                else
                {
                    o.SetSelected(false);
                }
            }
        }

        /// <summary>
        /// Gets the specified selected option (the value attribute).
        /// </summary>
        /// <returns></returns>
        public string GetSelectedOption()
        {
            foreach (Option option in options)
            {
                if (option.IsSelected())
                {
                    return option.Value;
                }
            }
            return null;
        }

        public class Option
        {
            public string Value { get; set; }
            
            private Boolean selected;

            public Option(String value)
            {
                Value = value;
                selected = false;
            }

            public Option(String value, Boolean selected)
            {
                Value = value;
                this.selected = selected;
            }

            public Boolean IsSelected()
            {
                return selected;
            }

            public void SetSelected(Boolean selected)
            {
                this.selected = selected;
            }
        }

        public class InvalidOptionException : Exception
        {
            public InvalidOptionException(string message)
                : base(message)
            {
            }

            public InvalidOptionException(String message, Exception inner)
                : base(message, inner)
            {
            }
        }
    }
}
