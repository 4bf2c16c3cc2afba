/*
 * Represents a parsed HTML form as a collection of fields plus named fieldsets, and submits it
 * through an IHttpClient. Submit chooses the request from the lower-cased Method: GET adds the
 * caller's data as a query string, DELETE sends only the action, and every other method goes to
 * DoPostOrPut. That path either uploads the file named by the form's FILE field, or marshals text,
 * checked checkbox, select and hidden values into form data. Fields and fieldsets must be added
 * before Submit is called.
 */
using System;
using System.IO;
using System.Web;
using System.Xml.XPath;
using System.Collections.Generic;
using RobHttpLib.DRAVEVIO.Robotics.Client.Impl;

namespace RobHttpLib.DRAVEVIO.Robotics.Client.State.Xhtml.Forms
{
    public class Form : FormFieldCollection
    {
        /// <summary>
        /// Fieldsets keyed by name. Each key holds every fieldset added under that name, in the
        /// order they were added.
        /// </summary>
        private Dictionary<string, List<FieldSet>> fieldSetMap = new Dictionary<string, List<FieldSet>>();
      
        public string Name { get; set; }
        public string TypeName { get; set; }
        public string Method { get; set; }
        public string Action { get; set; }
        public string EncType { get; set; }

        /// <summary>
        /// TypeName is left unset. EncType is later compared exactly, so only "" and
        /// "application/x-www-form-urlencoded" trigger marshalling.
        /// </summary>
        public Form(string name, string action, string method, string enctype)
        {
            Name = name;
            Action = action;
            Method = method;
            EncType = enctype;
        }

        /// <summary>
        /// Looks only at the first field stored under each name and returns the first one whose
        /// type is FILE, or null if there is none.
        /// </summary>
        public FormField GetFileFormField()
        {
            foreach (string key in formFieldsMap.Keys)
            {
                if (formFieldsMap[key][0].FieldType.Equals(FormFieldType.FILE))
                {
                    return formFieldsMap[key][0];
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first field registered under name, or null when the name is unknown.
        /// </summary>
        public FormField GetNamedFormField(string name)
        {
            if(!formFieldsMap.ContainsKey(name))
            {
                return null;
            }
            return formFieldsMap[name][0];
        }

        /// <summary>
        /// Returns every field that shares the name, such as a radio group. It returns null, not an
        /// empty list, when the name is absent.
        /// </summary>
        public List<FormField> GetNamedFormFields(string name)
        {
            if (!formFieldsMap.ContainsKey(name)) 
            {
                return null;
            }
            return formFieldsMap[name];
        }

        /// <summary>
        /// Fieldset fields come first, then the form's own fields. The three collectors below use
        /// the same order, which decides the order of values in the encoded body.
        /// </summary>
        public List<FormField> GetAllHiddenFormFields()
        {
            List<FormField> fields = new List<FormField> ();            
            List<FieldSet> fieldsets = GetFieldSets ();            
            foreach (FieldSet fieldset in fieldsets)
            {
                fields.AddRange (fieldset.GetHiddenFormFields ());
            }            
            fields.AddRange (GetHiddenFormFields ());            
            return fields;
        }

        public List<FormField> GetAllInputFormFields()
        {
            List<FormField> fields = new List<FormField>();            
            List<FieldSet> fieldsets = GetFieldSets ();            
            foreach (FieldSet fieldset in fieldsets)
            {
                fields.AddRange(fieldset.GetInputFormFields());
            }            
            fields.AddRange (GetInputFormFields ());            
            return fields;
        }

        public List<FormField> GetAllCheckboxFormFields()
        {
            List<FormField> fields = new List<FormField> ();            
            List<FieldSet> fieldsets = GetFieldSets ();            
            foreach (FieldSet fieldset in fieldsets)
            {
                fields.AddRange(fieldset.GetCheckboxFormFields());
            }            
            fields.AddRange (GetCheckboxFormFields ());            
            return fields;
        }
       
        public List<FormField> GetAllSelectFormFields()
        {
            List<FormField> fields = new List<FormField> ();            
            List<FieldSet> fieldsets = GetFieldSets ();            
            foreach (FieldSet fieldset in fieldsets)
            {
                fields.AddRange(fieldset.GetSelectFormFields());
            }            
            fields.AddRange (GetSelectFormFields ());            
            return fields;
        }
    
        #region fieldsets
        /// <summary>
        /// Duplicate names are allowed. A second fieldset named "a" is appended to the existing
        /// list instead of replacing it.
        /// </summary>
        public void AddFieldSet(FieldSet fieldSet)
        {
            if(!fieldSetMap.ContainsKey(fieldSet.Name))
            {
                fieldSetMap [fieldSet.Name] = new List<FieldSet> ();
            }
            fieldSetMap [fieldSet.Name].Add (fieldSet);
        }
      
        /// <summary>
        /// Flattens all name groups into one new list. A form with no fieldsets yields an empty
        /// list, never null.
        /// </summary>
        public List<FieldSet> GetFieldSets()
        {
            List<FieldSet> fieldsets = new List<FieldSet>();            
            foreach (List<FieldSet> fieldset in fieldSetMap.Values)
            {
                fieldsets.AddRange(fieldset);
            }            
            return fieldsets;
        }

        public FieldSet GetFieldSet(string name)
        {
            if (fieldSetMap.ContainsKey (name)) 
            {
                return fieldSetMap[name][0];
            }
            return null;
        }
        #endregion

        /// <summary>
        /// The method comparison ignores case because of ToLower. DELETE ignores data, while GET
        /// uses it as the query string and POST/PUT use it as the body.
        /// </summary>
        public IResponse Submit(IHttpClient client, string data = null)
        {
            string method = Method.ToLower();
            string action = Action;
            if(method.Equals("get"))
            {
                return DoGet(client, action, data);
            }
            else if(method.Equals("delete"))
            {
                return client.DoDelete (action);
            }
            else
            {
                // Any method other than get or delete ends up here, including post, put and any
                // unrecognised value.
                return DoPostOrPut (client, method, action, data);
            }
        }

        private IResponse DoPostOrPut(IHttpClient client, String formMethod, string formAction, string data)
        {        
            // The upload path is taken only when the caller supplied no data and the form has a
            // FILE field.
            if(data==null && GetFileFormField()!=null)
            {
                InputFormField fileFormField = GetFileFormField () as InputFormField;
                string file = fileFormField.Value;
                // Directory.Exists is checked as well, so a directory path reaches the directory
                // error below and not the missing-file error.
                if (File.Exists (file) || Directory.Exists (file)) {
                    FileAttributes attr = File.GetAttributes (file);
                    if ((attr & FileAttributes.Directory) == FileAttributes.Directory) {
                        throw new HttpClientException (string.Format ("{0} is a directory. Cannot upload directory.", file));
                    }
                    string filename = Path.GetFileName (file);
                    // The bare filename becomes the last path segment. With file "/tmp/a.txt",
                    // both "/upload" and "/upload/" become "/upload/a.txt".
                    if (formAction.EndsWith ("/")) {
                        formAction += filename;
                    } else {
                        formAction = formAction + "/" + filename;
                    }
                    // The raw file stream becomes the body. No form encoding or Content-Type
                    // header is added on this path.
                    IRequest request = new RobDefaultRequest (formAction, File.OpenRead (file));
                    // Only an exact "post" is sent as POST; every other method value is sent as
                    // PUT.
                    if (formMethod.Equals ("post")) {
                        return client.DoPost (request);
                    } else {
                        return client.DoPut (request);
                    } 
                } else {
                    throw new HttpClientException (string.Format ("File {0} doesn't exist.", file));
                }
            }
            else
            {
                IRequest request = new RobDefaultRequest (formAction);
                // For a url-encoded or empty EncType, the marshalled fields replace any data from
                // the caller. For other types, the caller's data is sent unchanged.
                if (EncType.Equals ("application/x-www-form-urlencoded") || EncType.Equals ("")) {
                    data = MarshallArguments (client);
                    request.AddHeader ("Content-Type", "application/x-www-form-urlencoded");
                }
                // A null body becomes an empty string, so the request always carries an entity.
                if (data == null) {
                    data = "";    
                }
                request.SetEntity (data);
                if (formMethod.Equals ("post")) {
                    return client.DoPost (request);
                } else {
                    return client.DoPut (request);
                }
            }
        }

        /// <summary>
        /// Collects fields in this order: input, checkbox, select, hidden. The client then encodes
        /// them, and repeated names keep every value.
        /// </summary>
        private string MarshallArguments(IHttpClient client)
        {
            System.Collections.Specialized.NameValueCollection keyvals = new System.Collections.Specialized.NameValueCollection(); 
            MarshallInputArguments (keyvals);            
            MarshallSelectArguments (keyvals);            
            MarshallHiddenArguments (keyvals);            
            return client.ToFormData (keyvals);
        }
      
        private void MarshallHiddenArguments(System.Collections.Specialized.NameValueCollection keyvals)
        {
            List<FormField> fields = GetAllHiddenFormFields ();          
            foreach(var item in fields)
            {
                var field = item as InputFormField;                
                keyvals.Add(field.Name,field.Value);
            }
        }
      
        private void MarshallSelectArguments(System.Collections.Specialized.NameValueCollection keyvals)
        {            
            List<FormField> fields = GetAllSelectFormFields();
            foreach(var item in fields)
            {
                SelectFormField field = item as SelectFormField;
                // Each select contributes the single value returned by GetSelectedOption.
                keyvals.Add(field.Name,field.GetSelectedOption());
            }
        }
      
        private void MarshallInputArguments(System.Collections.Specialized.NameValueCollection keyvals)
        {
            List<FormField> fields = GetAllInputFormFields ();           
            foreach(var item in fields)
            {
                var field = item as InputFormField;
                keyvals.Add(field.Name,field.Value);
            }
            fields = GetAllCheckboxFormFields ();
            foreach(var item in fields)
            {
                var field = item as CheckboxFormField;
                // Unchecked checkboxes add nothing, so their name is missing from the encoded
                // data.
                if(field.Checked){                    
                    keyvals.Add(field.Name,field.Value);
                }
            }
            
        }

        private IResponse DoGet(IHttpClient client, string form_action, string form_entity)
        {
            string url = null;
            if(form_entity !=null)
            {
                // For example, action "/items" with data "q=1&n=2" gives "/items?q=1&n=2".
                url = string.Format("{0}?{1}",form_action,form_entity);
            }
            else
            {
                url = form_action;
            }
            return client.DoGet (url);
        }
    }
}
