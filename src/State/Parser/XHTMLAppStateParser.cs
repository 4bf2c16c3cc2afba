/*
 * Turns a parsed XHTML page into an AppState. It reads the page title, the base URL, and the spans
 * of a "status" div (a message and a numeric code). It also turns a "state" div into one of three
 * state shapes. GetResourceState picks the shape. A div holding a list becomes a ResourceState
 * with top-level links, navigation links and one Resource per list item. Failing that, a div
 * holding forms becomes a FormResourceState. Otherwise it becomes a ResourceState with links only.
 * Every href and form action is prefixed with the base URL by plain string concatenation. The
 * class keeps no state between calls.
 */
using System;
using System.Linq;
using System.Xml;
using RobHttpLib.DRAVEVIO.Robotics.Client.State.Xhtml;
using RobHttpLib.DRAVEVIO.Robotics.Client.State.Xhtml.Forms;


namespace RobHttpLib.DRAVEVIO.Robotics.Client.State.Parser
{
    public class XHTMLAppStateParser
    {
        /// <summary>
        /// Status stays null when the page has no status div, and State stays null when it has no
        /// state div. Callers must allow for both.
        /// </summary>
        public static AppState ToAppState(XmlDocument doc)
        {
            AppState appState = new AppState();

            XmlNode statusDiv = XPathParser.GetDivWithClass(doc, "status");
            // The base URL is read once and passed down to every builder, so each href and form
            // action in the result is resolved against this one value.
            string baseUrl = XPathParser.GetBaseUrl(doc);
            string title = XPathParser.GetTitle(doc);

            appState.BaseUrl = baseUrl;

            if (statusDiv != null)
            {
                appState.Status = GetStatus(statusDiv);
            }
            appState.Title = title;
            XmlNode stateDiv = XPathParser.GetDivWithClass(doc, "state");
            if (stateDiv != null)
            {
                appState.State = GetResourceState(stateDiv, baseUrl);
            }

            return appState;
        }

        /// <summary>
        /// The checks run in a fixed order. A list wins over forms, so a state div with both a list
        /// and forms yields a ResourceState, and its forms are not parsed at all.
        /// </summary>
        private static Xhtml.State GetResourceState(XmlNode stateDivElement, string baseUrl)
        {
            XmlNode ulElemInState = XPathParser.GetList(stateDivElement);
            if (ulElemInState != null)
            {
                ResourceState state = new ResourceState();

                // Links come first, then navigation links, then resources. Each helper writes to a
                // different part of the state, so no step overwrites another.
                AddLinks(state, stateDivElement, baseUrl);
                AddNavigationLinks(state, stateDivElement, baseUrl);
                AddResources(state, stateDivElement, baseUrl);

                return state;
            }

            // Forms are queried here only to choose the shape. GetFormsInResourceState runs the
            // same query again to build them.
            XmlNodeList foundForms = XPathParser.GetFormsInElement(stateDivElement);
            if (foundForms.Count > 0)
            {
                FormResourceState s = new FormResourceState();
                s.SetFormCollection(GetFormsInResourceState(stateDivElement, baseUrl));
                return s;
            }

            // In the fallback case no resources are read, so GetResources on this state is empty.
            ResourceState state2 = new ResourceState();

            AddLinks(state2, stateDivElement, baseUrl);
            AddNavigationLinks(state2, stateDivElement, baseUrl);

            return state2;
        }

        /// <summary>
        /// Builds one Form per form element. The form's fields and its field sets are collected
        /// separately, and submit and button fields are left out of both.
        /// </summary>
        private static FormCollection GetFormsInResourceState(XmlNode element, string baseUrl)
        {
            XmlNodeList foundForms = XPathParser.GetFormsInElement(element);
            FormCollection formCollection = new FormCollection();

            foreach (XmlNode formElement in foundForms)
            {
                XmlNodeList formFields = XPathParser.GetFormFields(formElement);

                // Get form attributes
                string name = null;
                // The form name comes from the name attribute, falling back to id. With neither
                // attribute the name stays null.
                if (formElement.Attributes["name"] != null)
                {
                    name = formElement.Attributes["name"].Value;
                }
                if (name == null && formElement.Attributes["id"] != null)
                {
                    name = formElement.Attributes["id"].Value;
                }
                string formAction = null;
                //The action attribute is optional and may be missing or null
                if (formElement.Attributes["action"] != null)
                    formAction = formElement.Attributes["action"].Value;

                string method = null;
                if (formElement.Attributes["method"] != null)
                {
                    method = formElement.Attributes["method"].Value;
                }

                // Unlike method, which stays null when absent, enctype defaults to an empty
                // string.
                string enctype = "";
                if (formElement.Attributes["enctype"] != null)
                    enctype = formElement.Attributes["enctype"].Value;

                // A missing or empty action makes the form target the base URL itself. Otherwise
                // the two are joined with no separator added: base "B/" and action "x" give "B/x",
                // while base "B" gives "Bx".
                if (String.IsNullOrEmpty(formAction))
                    formAction = baseUrl;
                else formAction = baseUrl + formAction;

                Form form = new Form(name, formAction, method, enctype);
                if (formElement.Attributes["class"] != null)
                    form.TypeName = formElement.Attributes["class"].Value;

                // Fields directly under the form are handled one by one. Elements GetFormField
                // cannot map are skipped rather than failing the form.
                foreach (XmlNode formFieldElement in formFields)
                {
                    FormField field = GetFormField(formFieldElement);

                    if (field == null) continue;
                    // GetFormField already drops submit and button inputs. This check also
                    // excludes any field whose type ends up as SUBMIT or BUTTON.
                    if (field.FieldType == FormFieldType.SUBMIT || field.FieldType == FormFieldType.BUTTON)
                        continue;
                    form.AddFormField(field);
                }

                // Each field set becomes a FieldSet with the same field filtering as the form
                // itself. A null or empty result simply adds no field sets.
                XmlNodeList fieldSetsList = XPathParser.GetFieldSets(formElement);
                if (fieldSetsList != null && fieldSetsList.Count > 0)
                {
                    // Field sets exist, add them
                    foreach (XmlNode fieldSetElement in fieldSetsList)
                    {
                        string fieldSetName = null;
                        if (fieldSetElement.Attributes["name"] != null)
                        {
                            fieldSetName = fieldSetElement.Attributes["name"].Value;
                        }

                        FieldSet fieldSet = new FieldSet(fieldSetName);

                        XmlNodeList fieldSetFormFields = XPathParser.GetFieldSetFormFields(fieldSetElement);
                        foreach (XmlNode fieldSetFormFieldElement in fieldSetFormFields)
                        {
                            FormField field = GetFormField(fieldSetFormFieldElement);

                            if (field == null) continue;
                            if (field.FieldType == FormFieldType.SUBMIT || field.FieldType == FormFieldType.BUTTON)
                                continue;

                            fieldSet.AddFormField(field);
                        }
                        // A field set is attached only when GetFormFields on it returns at least
                        // one field. A set made only of skipped elements is dropped.
                        if (fieldSet.GetFormFields().Count > 0)
                            form.AddFieldSet(fieldSet);
                    }
                }
                formCollection.AddForm(form);
            }

            return formCollection;
        }

        /// <summary>
        /// Maps an input or select element to a FormField. It returns null for any other element,
        /// for an input with no type, for a submit or button input, and for any input or select
        /// without a name.
        /// </summary>
        private static FormField GetFormField(XmlNode elt)
        {
            if (elt.Name.Equals("input", StringComparison.InvariantCultureIgnoreCase))
            {
                string type = null;
                if (elt.Attributes["type"] != null)
                {
                    type = elt.Attributes["type"].Value;
                }
                // Like the checkbox and text checks below, these comparisons ignore case.
                if (type == null || type.Equals("submit", StringComparison.InvariantCultureIgnoreCase)
                    || type.Equals("button", StringComparison.InvariantCultureIgnoreCase)) return null;

                string value = null;
                if (elt.Attributes["value"] != null)
                {
                    value = elt.Attributes["value"].Value;
                }

                string name = null;
                if (elt.Attributes["name"] != null)
                {
                    name = elt.Attributes["name"].Value;
                }

                // The name is required because field collections are keyed by it. Nameless inputs
                // are dropped here.
                if (name == null) return null;

                // A checkbox counts as checked whenever the checked attribute exists, whatever its
                // value, so checked="" still sets Checked to true. Value may stay null.
                if (type.Equals("checkbox", StringComparison.InvariantCultureIgnoreCase))
                {
                    CheckboxFormField field = new CheckboxFormField(name);
                    string chkStr = null;
                    if (elt.Attributes["checked"] != null)
                    {
                        chkStr = elt.Attributes["checked"].Value;
                    }
                    if (chkStr != null)
                        field.Checked = true;
                    field.Value = value;
                    if (elt.Attributes["class"] != null)
                        field.ClassName = elt.Attributes["class"].Value;

                    return field;
                }

                // The constructor defaults the type to TEXT. Any input type not matched below,
                // such as "password" or "radio", therefore stays TEXT.
                InputFormField field2 = new InputFormField(name);

                field2.Value = value;
                if (elt.Attributes["class"] != null)
                    field2.ClassName = elt.Attributes["class"].Value;

                if (type.Equals("text", StringComparison.InvariantCultureIgnoreCase))
                    field2.FieldType = FormFieldType.TEXT;
                else if (type.Equals("hidden", StringComparison.InvariantCultureIgnoreCase))
                    field2.FieldType = FormFieldType.HIDDEN;
                else if (type.Equals("file", StringComparison.InvariantCultureIgnoreCase))
                    field2.FieldType = FormFieldType.FILE;

                return field2;
            }

            // A select gets its name and class the same way as an input. Without a name it is
            // dropped.
            if (elt.Name.Equals("select", StringComparison.InvariantCultureIgnoreCase))
            {
                string name = null;
                if (elt.Attributes["name"] != null)
                {
                    name = elt.Attributes["name"].Value;
                }
                if (name == null) return null;

                SelectFormField selectField = new SelectFormField(name);
                if (elt.Attributes["class"] != null)
                    selectField.ClassName = elt.Attributes["class"].Value;

                string multipleStr = null;

                if (elt.Attributes["multiple"] != null)
                {
                    multipleStr = elt.Attributes["multiple"].Value;
                }

                // Multiple is set by the mere presence of the multiple attribute, not by its
                // value.
                selectField.Multiple = multipleStr != null;

                // Every child element is treated as an option; text and comment nodes between
                // them have no attributes and are skipped.
                XmlNodeList options = elt.ChildNodes;
                // Every element child becomes an option, whatever its tag. An option's value comes
                // only from its value attribute and stays null without one; the option's text is
                // not used.
                foreach (XmlNode optionElement in options)
                {
                    if (optionElement.NodeType != XmlNodeType.Element) continue;
                    string value = null;
                    if (optionElement.Attributes["value"] != null)
                    {
                        value = optionElement.Attributes["value"].Value;
                    }

                    string selectedStr = null;
                    if (optionElement.Attributes["selected"] != null)
                    {
                        selectedStr = optionElement.Attributes["selected"].Value;
                    }


                    // Selection is set by the presence of the selected attribute. Several options
                    // may come out selected, and GetSelectedOption returns the first of them.
                    SelectFormField.Option option = new SelectFormField.Option(value, selectedStr != null);

                    selectField.AddOption(option);

                }

                return selectField;
            }

            // Any other element, such as a textarea, gives null, and the callers skip it.
            return null;
        }

        /// <summary>
        /// Adds all Resources to a given {@link ResourceState}.
        /// </summary>
        /// <param name="state"></param>
        /// <param name="stateDivElement"></param>
        private static void AddResources(ResourceState state, XmlNode stateDivElement, string baseUrl)
        {

            // Builds one Resource per list item. The item's class becomes TypeName and its title
            // becomes InstanceName. Each span that has a class adds a property named after that
            // class.
            XmlNodeList listItemElements = XPathParser.GetListItems(stateDivElement);

            foreach (XmlNode listItemElement in listItemElements)
            {
                Resource resource = new Resource();

                // Links are read before the properties. Action and self links are kept apart from
                // the class-keyed links.
                AddLinksToResource(resource, listItemElement, baseUrl);

                string typeName = null;
                if (listItemElement.Attributes["class"] != null)
                {
                    typeName = listItemElement.Attributes["class"].Value;
                }
                string instanceName = null;
                if (listItemElement.Attributes["title"] != null)
                {
                    instanceName = listItemElement.Attributes["title"].Value;
                }
                resource.TypeName = typeName;
                resource.InstanceName = instanceName;
                XmlNodeList spans = XPathParser.GetSpans(listItemElement);
                foreach (XmlNode span in spans)
                {
                    string spanName = null;
                    if (span.Attributes["class"] != null)
                    {
                        spanName = span.Attributes["class"].Value;
                    }
                    // InnerText joins all text inside the span, including the text of nested
                    // elements.
                    string value = span.InnerText;

                    // A span without a class names no property and is skipped, as in GetStatus.
                    if (spanName != null)
                        resource.AddProperty(spanName, value);
                }

                // AddResource keeps resources by InstanceName. An item without a title is
                // discarded, and a later item with the same title replaces an earlier one.
                state.AddResource(resource);
            }
        }

        /// <summary>
        /// Routes each link by its rel. "action" goes to Action and "self" goes to Self; the
        /// comparison is case-sensitive, so "Self" does not match. Other links are kept only if
        /// they have a class, keyed by that class, with the last one winning.
        /// </summary>
        private static void AddLinksToResource(Resource resource, XmlNode resourceElem, string baseUrl)
        {

            XmlNodeList links = XPathParser.GetLinks(resourceElem);

            foreach (XmlNode link in links)
            {
                Link l = new Link();
                // Without an href attribute, Href stays null instead of becoming the bare base
                // URL.
                if (link.Attributes["href"] != null)
                {
                    l.Href = baseUrl + link.Attributes["href"].Value;
                }
                if (link.Attributes["class"] != null)
                {
                    l.ClassName = link.Attributes["class"].Value;
                }
                if (link.Attributes["rel"] != null)
                {
                    l.Relation = link.Attributes["rel"].Value;
                }

                if (l.Relation != null && l.Relation.Equals("action"))
                {
                    resource.Action = l;
                }
                else if (l.Relation != null && l.Relation.Equals("self"))
                {
                    resource.Self = l;
                }
                else if (l.ClassName != null)
                {
                    resource.AddLink(l);
                }
            }

        }

        /// <summary>
        /// Adds all Link types to a given {@Link ResourceState}.
        /// </summary>
        /// <param name="state"></param>
        /// <param name="stateDivElement"></param>
        private static void AddLinks(ResourceState state, XmlNode stateDivElement, string baseUrl)
        {

            // Uses the same routing as AddLinksToResource, but every other link is passed to
            // State.AddLink, which drops links without a class. A link with a rel such as "next"
            // and a class therefore also lands among the general links.
            XmlNodeList links = XPathParser.GetTopLevelLinks(stateDivElement);

            foreach (XmlNode link in links)
            {
                Link l = new Link();

                if (link.Attributes["rel"] != null)
                {
                    l.Relation = link.Attributes["rel"].Value;
                }
                if (link.Attributes["href"] != null)
                {
                    l.Href = baseUrl + link.Attributes["href"].Value;
                }
                if (link.Attributes["class"] != null)
                {
                    l.ClassName = link.Attributes["class"].Value;
                }

                // The rel checks come before any class check, so an action or self link never
                // appears in the class-keyed links.
                if (l.Relation != null && l.Relation.Equals("action"))
                {
                    state.Action = l;
                }
                else if (l.Relation != null && l.Relation.Equals("self"))
                {
                    state.Self = l;
                }
                else
                {
                    state.AddLink(l);
                }
            }
        }

        /// <summary>
        /// Adds all Navigation link types to a given {@link ResourceState}.
        /// </summary>
        /// <param name="state"></param>
        /// <param name="stateDivElement"></param>
        private static void AddNavigationLinks(ResourceState state, XmlNode stateDivElement, string baseUrl)
        {

            // Each relation is looked up on its own. A missing one yields null and is skipped, so
            // a page may offer any subset of the four.
            XmlNode nextLink = XPathParser.GetLinkWithRelation(stateDivElement, "next");
            XmlNode prevLink = XPathParser.GetLinkWithRelation(stateDivElement, "previous");
            XmlNode firstLink = XPathParser.GetLinkWithRelation(stateDivElement, "first");
            XmlNode lastLink = XPathParser.GetLinkWithRelation(stateDivElement, "last");

            if (nextLink != null)
            {
                // State.AddNavigationLink keys links by their Relation, so the order of these
                // calls does not matter. HasNext and the other checks depend on the rel being
                // copied by createLink.
                state.AddNavigationLink(createLink(nextLink, baseUrl));
            }
            if (prevLink != null)
            {
                state.AddNavigationLink(createLink(prevLink, baseUrl));
            }
            if (firstLink != null)
            {
                state.AddNavigationLink(createLink(firstLink, baseUrl));
            }
            if (lastLink != null)
            {
                state.AddNavigationLink(createLink(lastLink, baseUrl));
            }

        }

        /// <summary>
        /// Copies href (with the base URL prefixed), rel and class into a Link without any routing.
        /// It is used only for navigation links.
        /// </summary>
        private static Link createLink(XmlNode node, string baseUrl)
        {

            Link l = new Link();
            if (node.Attributes["href"] != null)
            {
                l.Href = baseUrl + node.Attributes["href"].Value;
            }
            if (node.Attributes["rel"] != null)
            {
                l.Relation = node.Attributes["rel"].Value;
            }
            if (node.Attributes["class"] != null)
            {
                l.ClassName = node.Attributes["class"].Value;
            }
            return l;
        }

        /// <summary>
        /// Reads and returns the {@link Status} from a given node.
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private static AppStateStatus GetStatus(XmlNode node)
        {
            // Returns null when the status div has no spans, so AppState.Status can be null even
            // when the div exists. Only spans with class "msg" or "code" are read, and the match
            // is case-sensitive.
            AppStateStatus status = null;
            XmlNodeList spans = XPathParser.GetSpans(node);
            if (spans.Count > 0) status = new AppStateStatus();
            foreach (XmlNode span in spans)
            {
                string spanName = null;
                if (span.Attributes["class"] != null)
                {
                    spanName = span.Attributes["class"].Value;
                }
                string value = span.InnerText;
                if (spanName != null)
                {
                    if (spanName.Equals("msg"))
                    {
                        status.Message = value;
                    }
                    else if (spanName.Equals("code"))
                    {
                        try
                        {
                            // Convert.ToInt32 accepts surrounding whitespace, so " 200 " gives
                            // 200. Text like "2OO" raises FormatException, and a value beyond the
                            // Int32 range raises OverflowException. Either way the error is only
                            // written to the console and Code keeps its previous value, 0 if no
                            // earlier code span was read.
                            status.Code = System.Convert.ToInt32(value);
                        }
                        catch (FormatException e)
                        {
                            System.Console.WriteLine("Input string is not a sequence of digits." + e.Message);
                        }
                        catch (OverflowException e)
                        {
                            System.Console.WriteLine("The number cannot fit in an Int32." + e.Message);
                        } 
                    }
                }

            }
            return status;
        }
    }
}
