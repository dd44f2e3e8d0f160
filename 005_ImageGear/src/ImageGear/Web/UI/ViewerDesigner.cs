/*
 * Design-time support for the viewer server controls: it renders a placeholder HTML snippet on the
 * design surface, adds a viewer action list to the smart-tag panel, and offers commands that
 * inspect and edit the web project's web.config. Configuration work follows one of two routes. One
 * reads or writes through the System.Configuration object model returned by
 * IWebApplication.OpenWebConfiguration. The other loads the raw web.config file into an
 * XmlDocument, edits nodes and saves the document back to the file's physical path. Initialize
 * records which viewer type is being designed in appviewer, GetViewerDesignTimeHtml reads it to
 * choose the caption, and OnComponentChanged keeps the preview fields in step. Each config method
 * first asks GetService for IWebApplication, and most failures end in a modal MessageBox rather
 * than an exception.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Configuration;
using System.Web.Configuration;
using System.Web.UI;
using System.Web.UI.Design;
using Drawing.Resources;

#pragma warning disable 1591
namespace ImageGear.Web.UI
{
    #region class ViewerDesigner

    /// <summary>
    /// Designer attached to the viewer controls; hiding it from the editor keeps it out of
    /// IntelliSense, while the design host still creates it for the component. Its state lives in
    /// four string fields that are filled by Initialize and OnComponentChanged.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class ViewerDesigner : ControlDesigner
    {
        #region Member Variables

        /// <summary>
        /// Markup for a preview element, rebuilt on every OnComponentChanged from
        /// appviewerControlId and viewerName; it stays null until the first property change is
        /// seen.
        /// </summary>
        private string previewControl;
        /// <summary>
        /// Type name of the designed component, set once in Initialize; it stays empty for any type
        /// other than the three exact view types, and GetViewerDesignTimeHtml then falls through to
        /// its last caption branch.
        /// </summary>
        private string appviewer = String.Empty;
        /// <summary>
        /// Last value assigned to a member whose lower-cased name is "appviewercontrolid"; empty
        /// until such a change arrives, and then used as the viewerControlId attribute of
        /// previewControl.
        /// </summary>
        private string appviewerControlId = String.Empty;
        /// <summary>
        /// Last value assigned to a member whose lower-cased name is "appviewer"; this is separate
        /// from the appviewer field, which holds the designed type name and is never changed by
        /// property edits.
        /// </summary>
        private string viewerName = String.Empty;

        #endregion Member Variables

        #region Construction/Destruction

        /// <summary>
        /// Nothing happens here; all setup waits for Initialize, which the designer host calls
        /// after construction with the component being designed.
        /// </summary>
        public ViewerDesigner()
        {
        }

        #endregion Q.Construction/Destruction

        #region Propertie(s)

		/// <summary>
		/// Returning true lets the design surface show sizing handles for the control, so its width
		/// and height can be dragged.
		/// </summary>
		public override bool AllowResize
        { 
			get
			{
				return true;
			}
        }
        
        [EditorBrowsable(EditorBrowsableState.Never)]
		public override System.ComponentModel.Design.DesignerActionListCollection ActionLists
        {
            // A new collection is built on every get: the base action lists are added first and
            // the viewer list second, so the viewer's commands appear after the standard ones. The
            // viewer list receives this designer instance.
            get 
            {
                System.ComponentModel.Design.DesignerActionListCollection actionLists = new System.ComponentModel.Design.DesignerActionListCollection();
                actionLists.AddRange(base.ActionLists);
                actionLists.Add(new ViewerControlActionList(this));
                return actionLists;
            }
        }

    #endregion Q.Propertie(s)

        #region Method(s)

		/// <summary>
		/// Builds the handler entry as path, type and verb, where the verb "*" covers every HTTP
		/// verb. RegisterHttpHandler adds this entry and IsHttpHandlerRegistered searches for it,
		/// so both work from the same three strings; changing one here changes the registration and
		/// the check together.
		/// </summary>
		private static System.Web.Configuration.HttpHandlerAction CreateHttpHandlerAction()
        {
            return new System.Web.Configuration.HttpHandlerAction("ImageGear19.axd", "ImageGear.Web.ImageHandler, Imaging", "*");
        }

        /// <summary>
        /// The work and all error handling sit in GetViewerDesignTimeHtml, which never returns an
        /// empty string because it falls back to the empty-design-time HTML.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override string GetDesignTimeHtml()
        {
            string sHtml = this.GetViewerDesignTimeHtml();
            return sHtml;
        }

        /// <summary>
        /// Only forwards to the base implementation; OnComponentChanged calls it after each
        /// property change so the design surface picks up the new HTML.
        /// </summary>
        public override void UpdateDesignTimeHtml()
        {
            base.UpdateDesignTimeHtml();
        }

        /// <summary>
        /// Member names are lower-cased with the invariant culture before comparing, so "AppViewer"
        /// and "APPVIEWER" match alike. Example: after AppViewerControlId becomes "Viewer1" and
        /// AppViewer becomes "ImageView", previewControl reads &lt;iggwc:previewControl width="150"
        /// height="150" viewerControlId="Viewer1" viewer="ImageView" /&gt;.
        /// </summary>
        public override void OnComponentChanged(object sender, System.ComponentModel.Design.ComponentChangedEventArgs ce)
        {
            if (ce.Member.Name.ToLower(System.Globalization.CultureInfo.InvariantCulture) == "appviewercontrolid")
            {
                appviewerControlId = ce.NewValue.ToString();
            }
            else if(ce.Member.Name.ToLower(System.Globalization.CultureInfo.InvariantCulture) == "appviewer")
            {
                viewerName = ce.NewValue.ToString();
            }

            // Rebuilt for every change, including changes to unrelated members, from the current
            // values of both fields; a field that has not been set yet gives an empty attribute
            // such as viewer="".
            this.previewControl = string.Format(System.Globalization.CultureInfo.InvariantCulture, "<iggwc:previewControl width=\"150\" height=\"150\" viewerControlId=\"{0}\" viewer=\"{1}\" />", appviewerControlId, viewerName);

            // The base designer handles the change first; the fields above are updated before
            // UpdateDesignTimeHtml so the refreshed rendering sees the new values.
            base.OnComponentChanged(sender, ce);
            UpdateDesignTimeHtml();
        }

		/// <summary>
		/// base.Initialize must run first so the designer is bound to the component before anything
		/// else reads it. The exact type comparison with GetType() means a subclass of one of the
		/// view types does not match, and appviewer then stays empty.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public override void Initialize(System.ComponentModel.IComponent component)
        {
            base.Initialize(component);

            //Setting our class
            if (component.GetType() == typeof(ImageView))
            {
                // The stored name is compared as a literal in GetViewerDesignTimeHtml, so the
                // string must stay in step with the checks there.
                this.appviewer = "ImageView";
            }
			else if (component.GetType() == typeof(ThumbnailView))
			{
				// Set only when the component's runtime type is exactly ThumbnailView.
				this.appviewer = "ThumbnailView";
			}
			else if (component.GetType() == typeof(PageView))
			{
				// Set only when the component's runtime type is exactly PageView;
				// GetViewerDesignTimeHtml compares against this same literal.
				this.appviewer = "PageView";
			}
        }

        /// <summary>
        /// Adds our handler object to the httpHandler section of web.config
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        internal void RegisterHttpHandler()
        {
            // Every step sits inside this try, so a failure while opening, editing or saving the
            // configuration ends in the catch below instead of reaching the action list that
            // called it.
            try
            {
                //Here we get a reference to our web project and it's config object
                IWebApplication iWebApp = (IWebApplication)GetService(typeof(IWebApplication));
                // With no IWebApplication service (for example outside a web project) the method
                // returns quietly, without a dialog.
                if (iWebApp != null)
                {
                    // The argument is isReadOnly, so false opens a writable configuration; this is
                    // needed because config.Save runs further down.
                    System.Configuration.Configuration config = iWebApp.OpenWebConfiguration(false);
                    if (config != null)
                    {
                        //Get the httpHandlers to see if our handler exists, if not add it
                        HttpHandlersSection httpHandler = (HttpHandlersSection)config.GetSection("system.web/httpHandlers");
                        // When system.web has no httpHandlers section, a new one is created and
                        // added to the system.web section group before the handler is added.
                        if (httpHandler == null)
                        {
                            httpHandler = new HttpHandlersSection();
                            ConfigurationSectionGroup csg = config.GetSectionGroup("system.web");
                            if (csg == null)
                            {
                                config.SectionGroups.Add("system.web", new ConfigurationSectionGroup());
                            }
                            csg.Sections.Add("httpHandlers", httpHandler);
                        }
                        // Nothing here checks for an existing entry; IsHttpHandlerRegistered
                        // performs that check separately, against the same entry built by
                        // CreateHttpHandlerAction.
                        httpHandler.Handlers.Add(CreateHttpHandlerAction());
                        // Minimal save mode writes only the properties that were changed, so the
                        // rest of web.config keeps its existing content.
                        config.Save(System.Configuration.ConfigurationSaveMode.Minimal);
                        // The success dialog uses a caption string from StringDecryptor and the
                        // Asterisk (information) icon.
                        MessageBox.Show("HttpHandler added to your web.config. The IDE should now work perfectly.", StringDecryptor.Decrypt(454670889), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }
                }
            }
            catch (Exception ex)
            {
                //If this occurs during runtime(which should never happen) we shouldn't pop up the msgbox.
                if (System.Web.HttpContext.Current == null)
                {
					// HttpContext.Current is null at design time, so the dialog appears there;
					// when a request context exists the exception is swallowed with no output.
					MessageBox.Show("Problem adding HttpHandler to web.config. You may add it manually.", "Error: " + ex.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Determines if our handler object exists in the httpHandlers section of web.config
        /// </summary>
		/// <returns>True if and only if our handler exists in the httpHandlers section of web.config</returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        internal bool IsHttpHandlerRegistered()
        {
            //Here we get a reference to our web project and it's config object
            IWebApplication iWebApp = (IWebApplication)GetService(typeof(IWebApplication));
            // A missing host service, configuration or section all give false. There is no try
            // block, so an exception from opening the configuration reaches the caller.
            if (iWebApp != null)
            {
				// Opened read-only (isReadOnly true) because this method only inspects the
				// handlers.
				System.Configuration.Configuration config = iWebApp.OpenWebConfiguration(true);
                if (config != null)
                {
                    //Get our handler object from the handler section and see if it exists
                    HttpHandlersSection httpHandler = (HttpHandlersSection)config.GetSection("system.web/httpHandlers");
                    if (httpHandler != null)
                    {
                        // Searches the handlers collection for the entry built by
                        // CreateHttpHandlerAction; any index from 0 upward counts as registered.
                        if (httpHandler.Handlers.IndexOf(CreateHttpHandlerAction()) >= 0)
                        {
                            return true;
                        }
                    }
                }
            }
            // Reached for every case in which the handler was not found, including a missing host,
            // configuration or section.
            return false;
        }

        /// <summary>
        /// Determines if the web.config has a start-up entry
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        internal bool HasProjectXmlEntry()
        {
            //Here we get a reference to our web project and it's config object
            IWebApplication iWebApp = (IWebApplication)GetService(typeof(IWebApplication));
            // This check reads the raw XML file instead of the configuration API, so it sees only
            // what is literally written in the project's own web.config.
            if (iWebApp != null)
            {
                XmlDocument xmlDoc = new XmlDocument();
                // Clearing the resolver stops XmlDocument.Load from fetching external DTDs or
                // entities referenced by the file.
                xmlDoc.XmlResolver = null;
                try
                {
                    //Here we get a reference to our web.config and load it as an xml document
                    IProjectItem webConfig = iWebApp.GetProjectItemFromUrl("web.config");
                    if (webConfig != null)
                    {
                        string projectPhysicalPath = webConfig.PhysicalPath;
                        xmlDoc.Load(projectPhysicalPath);

                        // The appSettings search runs only when the file has at least one
                        // configuration/system.web/compilation element; without it the result is
                        // false.
                        XmlNodeList targetTypeNodList = xmlDoc.SelectNodes("configuration/system.web/compilation");
                        if (targetTypeNodList != null && targetTypeNodList.Count > 0)
                        {
                            // The loop reads the attributes of each configuration/appSettings
                            // element itself, not those of its add children. An appSettings
                            // element whose name attribute equals "ImageGearWebViewersStartUp"
                            // exactly (case-sensitive) makes the result true.
                            XmlNodeList nodeList = xmlDoc.SelectNodes("configuration/appSettings");
                            for (int i = 0; i < nodeList.Count; i++)
                            {
                                XmlAttribute nodeAttr = nodeList[i].Attributes["name"];
                                if (nodeAttr != null && nodeAttr.Value.Equals("ImageGearWebViewersStartUp"))
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A load or parse error shows a dialog and then falls through to false, so
                    // callers cannot tell an unreadable file from a missing entry.
                    MessageBox.Show("Problem reading your web.config. " + ex.Message, "ImageGear Viewers", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            return false;
        }

        /// <summary>
        /// Sets a start-up entry in the web.config
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        internal void CreateProjectXmlLayout()
        {
            //Here we get a reference to our web project and it's config object
            IWebApplication iWebApp = (IWebApplication)GetService(typeof(IWebApplication));
            if (iWebApp != null)
            {
                // The raw file is edited through XmlDocument, with external resolution switched
                // off as in the other XML-based methods.
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                try
                {
                    // Without a web.config project item, the method does nothing and shows no
                    // dialog.
                    IProjectItem webConfig = iWebApp.GetProjectItemFromUrl("web.config");
                    if (webConfig != null)
                    {
                        string projectPhysicalPath = webConfig.PhysicalPath;
                        xmlDoc.Load(projectPhysicalPath);

                        //Here we get our target node and create it if it doesn't exist
                        XmlNode targetNode = xmlDoc.SelectSingleNode(StringDecoder.DecodeString(454670888));
                        if (targetNode == null)
                        {
                            XmlNode parentNode = xmlDoc.SelectSingleNode(StringDecoder2.GetString(454670869));
                            // When that parent is also missing, an intermediate element is
                            // appended to a higher node first, then the parent is selected again
                            // by path so that the newly added element is found.
                            if (parentNode == null)
                            {
                                // If this higher node is absent, SelectSingleNode returns null and
                                // AppendChild throws, which the outer catch reports.
                                parentNode = xmlDoc.SelectSingleNode(StringDecryptor.Decrypt(454670894));
                                XmlNode groupNode = xmlDoc.CreateNode(XmlNodeType.Element, StringDecoder.DecodeString(454670889), null);
                                parentNode.AppendChild(groupNode);
                                parentNode = xmlDoc.SelectSingleNode(StringDecoder.DecodeString(454670890));
                            }
                            XmlNode newTargetNode = xmlDoc.CreateNode(XmlNodeType.Element, StringDecoder2.GetString(454670870), null);
                            // AppendChild places the new element after any existing children of
                            // the parent.
                            parentNode.AppendChild(newTargetNode);
                        }

                        // Scans the configuration/appSettings elements for an attribute, named by
                        // a StringDecryptor string, whose value matches a StringDecoder string;
                        // the first match sets bFound and ends the scan.
                        XmlNodeList nodeList = xmlDoc.SelectNodes("configuration/appSettings");
                        if (nodeList != null)
                        {
                            bool bFound = false;
                            for (int i = 0; i < nodeList.Count; i++)
                            {
                                XmlAttribute nodeAttr = nodeList[i].Attributes[StringDecryptor.Decrypt(454670895)];
                                if (nodeAttr != null && nodeAttr.Value.Equals(StringDecoder.DecodeString(454670891)))
                                {
                                   bFound = true;
                                   break;
                                }
                            }

                            // The new element is built and saved only when no match was found;
                            // otherwise the method ends with no dialog and no save.
                            if (!bFound)
                            {
                                try
                                {
                                    // Selects again the node that the first lookup in this method
                                    // searched for; the new element is appended under it.
                                    XmlNode compilationNode = xmlDoc.SelectSingleNode(StringDecoder.DecodeString(454670888));
                                    XmlNode newNode = xmlDoc.CreateNode(XmlNodeType.Element, StringDecoder2.GetString(454670871), null);
                                    XmlAttribute attrName = xmlDoc.CreateAttribute(StringDecryptor.Decrypt(454670895));
                                    attrName.Value = StringDecoder.DecodeString(454670891);
                                    XmlAttribute attrValue = xmlDoc.CreateAttribute(StringDecoder2.GetString(454670888));
                                    attrValue.Value = StringDecryptor.Decrypt(454670880);
                                    XmlAttribute attrThird = xmlDoc.CreateAttribute(StringDecoder.DecodeString(454670892));
                                    attrThird.Value = StringDecoder2.GetString(454670889);
                                    XmlAttribute attrFourth = xmlDoc.CreateAttribute(StringDecryptor.Decrypt(454670881));
                                    attrFourth.Value = StringDecoder.DecodeString(454670893);
                                    // Attributes are written in the order they are appended: name,
                                    // value, third, fourth.
                                    newNode.Attributes.Append(attrName);
                                    newNode.Attributes.Append(attrValue);
                                    newNode.Attributes.Append(attrThird);
                                    newNode.Attributes.Append(attrFourth);
                                    compilationNode.AppendChild(newNode);
                                    // This is the only Save in the method, so nodes created
                                    // earlier are written to disk only on this path.
                                    xmlDoc.Save(webConfig.PhysicalPath);
                                    MessageBox.Show(StringDecoder2.GetString(454670890), StringDecryptor.Decrypt(454670889), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                                }
                                catch (Exception createEx)
                                {
                                    // Failures while building or saving the new element are
                                    // reported by this inner catch; load and XPath failures reach
                                    // the outer catch instead.
                                    MessageBox.Show(StringDecoder.DecodeString(454670894) + createEx.Message, StringDecoder2.GetString(454670891), MessageBoxButtons.OK, MessageBoxIcon.Error);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(StringDecoder.DecodeString(454670895) + ex.Message, StringDecoder2.GetString(454670891), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Creates the configuration layout in the web.config, or completes it when it already exists
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        internal void CreateWebConfigLayout()
        {
            //Here we get a reference to our web project and it's config object
            IWebApplication iWebApp = (IWebApplication)GetService(typeof(IWebApplication));

            // Unlike the read-only checks, a missing host service here shows an error dialog
            // before returning.
            if (iWebApp == null)
            {
                MessageBox.Show(StringDecryptor.Decrypt(454670882), StringDecoder.DecodeString(454670880), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            IProjectItem webConfig = iWebApp.GetProjectItemFromUrl("web.config");
            // A project without a web.config item returns without a dialog, before the try block
            // starts.
            if (webConfig == null)
            {
                return;
            }

            try
            {
                string rootPath = webConfig.PhysicalPath;
                xmlDoc.Load(rootPath);
                // Whether the node at this path exists decides the branch: absent means the full
                // layout is written below, present means UpdateWebConfigLayout completes it.
                XmlNode rootNode = xmlDoc.SelectSingleNode(StringDecoder.DecodeString(454670881));

                if (rootNode == null)
                {
                    // The chain starts under configuration/system.web/compilation. Each step
                    // appends one element and saves, and the next step selects that element by
                    // path as its parent, so the order of the steps must stay as it is.
                    rootNode = xmlDoc.SelectSingleNode("configuration/system.web/compilation");
                    XmlNode newNode = xmlDoc.CreateNode(XmlNodeType.Element, StringDecryptor.Decrypt(454670883), null);
                    rootNode.AppendChild(newNode);
                    // The file is saved after every step, so an exception partway through leaves
                    // web.config holding the steps already done.
                    xmlDoc.Save(webConfig.PhysicalPath);

                    rootNode = xmlDoc.SelectSingleNode(StringDecoder2.GetString(454670893));
                    newNode = xmlDoc.CreateNode(XmlNodeType.Element, StringDecryptor.Decrypt(454670885), null);
                    rootNode.AppendChild(newNode);
                    xmlDoc.Save(webConfig.PhysicalPath);

                    // Four XML comment nodes are appended to the selected node first, so they end
                    // up directly before the element added next.
                    rootNode = xmlDoc.SelectSingleNode(StringDecryptor.Decrypt(454670886));
                    XmlNode commentNode = xmlDoc.CreateComment(StringDecoder2.GetString(454670894));
                    rootNode.AppendChild(commentNode);
                    commentNode = xmlDoc.CreateComment(StringDecryptor.Decrypt(454670887));
                    rootNode.AppendChild(commentNode);
                    commentNode = xmlDoc.CreateComment(StringDecoder.DecodeString(454670882));
                    rootNode.AppendChild(commentNode);
                    commentNode = xmlDoc.CreateComment(StringDecoder2.GetString(454670895));
                    rootNode.AppendChild(commentNode);

                    // Builds an element with a name attribute and a second attribute, then appends
                    // it after the comments just written.
                    newNode = xmlDoc.CreateNode(XmlNodeType.Element, StringDecoder2.GetString(454670871), null);
                    XmlAttribute newASAttrib = xmlDoc.CreateAttribute(StringDecryptor.Decrypt(454670895));
                    newASAttrib.Value = StringDecoder.DecodeString(454670883);
                    XmlAttribute newASAVattrib = xmlDoc.CreateAttribute(StringDecoder2.GetString(454670880));
                    newASAVattrib.Value = StringDecryptor.Decrypt(454670904);
                    newNode.Attributes.Append(newASAttrib);
                    newNode.Attributes.Append(newASAVattrib);
                    rootNode.AppendChild(newNode);
                    xmlDoc.Save(webConfig.PhysicalPath);

                    // Next step: a new element under a node selected by a StringDecryptor path;
                    // the following step selects it again by path to add its own child.
                    rootNode = xmlDoc.SelectSingleNode(StringDecryptor.Decrypt(454670884));
                    newNode = xmlDoc.CreateNode(XmlNodeType.Element, StringDecoder.DecodeString(454670884), null);
                    rootNode.AppendChild(newNode);
                    xmlDoc.Save(webConfig.PhysicalPath);

                    // This element carries a name and a second attribute from the string helpers,
                    // the same pair that UpdateWebConfigLayout writes when it has to create this
                    // group.
                    rootNode = xmlDoc.SelectSingleNode(StringDecoder.DecodeString(454670885));
                    newNode = xmlDoc.CreateNode(XmlNodeType.Element, StringDecoder2.GetString(454670881), null);
                    newASAttrib = xmlDoc.CreateAttribute(StringDecryptor.Decrypt(454670895));
                    newASAttrib.Value = StringDecoder.DecodeString(454670886);
                    newASAVattrib = xmlDoc.CreateAttribute(StringDecoder2.GetString(454670882));
                    newASAVattrib.Value = StringDecryptor.Decrypt(454670905);
                    newNode.Attributes.Append(newASAttrib);
                    newNode.Attributes.Append(newASAVattrib);
                    rootNode.AppendChild(newNode);
                    xmlDoc.Save(webConfig.PhysicalPath);

                    // Another container element is appended here and becomes the parent of the
                    // four-attribute element built in the final step.
                    rootNode = xmlDoc.SelectSingleNode(StringDecryptor.Decrypt(454670906));
                    newNode = xmlDoc.CreateNode(XmlNodeType.Element, StringDecoder.DecodeString(454670887), null);
                    rootNode.AppendChild(newNode);
                    xmlDoc.Save(webConfig.PhysicalPath);

                    // The last element gets a name and three more attributes; the save that
                    // follows finishes the layout, and only then is the success dialog shown.
                    rootNode = xmlDoc.SelectSingleNode(StringDecoder.DecodeString(454670904));
                    newNode = xmlDoc.CreateNode(XmlNodeType.Element, StringDecoder2.GetString(454670871), null);
                    newASAttrib = xmlDoc.CreateAttribute(StringDecryptor.Decrypt(454670895));
                    newASAttrib.Value = StringDecoder.DecodeString(454670905);
                    newNode.Attributes.Append(newASAttrib);
                    newASAVattrib = xmlDoc.CreateAttribute(StringDecoder2.GetString(454670883));
                    newASAVattrib.Value = StringDecryptor.Decrypt(454670907);
                    newNode.Attributes.Append(newASAVattrib);
                    newASAVattrib = xmlDoc.CreateAttribute(StringDecoder.DecodeString(454670906));
                    newASAVattrib.Value = StringDecoder2.GetString(454670884);
                    newNode.Attributes.Append(newASAVattrib);
                    XmlAttribute extraAttrib = xmlDoc.CreateAttribute(StringDecryptor.Decrypt(454670908));
                    extraAttrib.Value = StringDecoder.DecodeString(454670907);
                    newNode.Attributes.Append(extraAttrib);
                    rootNode.AppendChild(newNode);
                    xmlDoc.Save(webConfig.PhysicalPath);

                    // Shown only after every step has been saved without an exception.
                    MessageBox.Show(StringDecoder2.GetString(454670885), StringDecryptor.Decrypt(454670909), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
                else
                {
                    // UpdateWebConfigLayout loads the file again itself rather than reusing
                    // xmlDoc, so it reads what is on disk.
                    UpdateWebConfigLayout();
                }
            }
            catch (Exception ex)
            {
                // Any exception in either branch, including a null node from a failed path lookup,
                // is reported here with its message.
                MessageBox.Show(StringDecoder2.GetString(454670886) + ex.Message, StringDecryptor.Decrypt(454670910), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Adds or updates a configuration entry of the given name in the web.config
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        internal void AddOrUpdateXmlEntry(string entryName, string entryValue)
        {
            IWebApplication iWebApp = (IWebApplication)GetService(typeof(IWebApplication));

            // Without the host service, an error dialog is shown and nothing is read.
            if (iWebApp == null)
            {
                MessageBox.Show(StringDecoder2.GetString(454670887), StringDecryptor.Decrypt(454670911), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // entryName must equal one of two names from the string helpers; any other value is
            // rejected with a dialog before the file is touched. A null entryName throws here,
            // outside the try block.
            if (!entryName.Equals(StringDecryptor.Decrypt(454670896)) && !entryName.Equals(StringDecoder2.GetString(454670904)))
            {
                MessageBox.Show(StringDecoder2.GetString(454670905), StringDecryptor.Decrypt(454670911), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            try
            {
                // Set when a section element with the expected name attribute already exists, so
                // the section is not added twice.
                bool entryFound = false;
                IProjectItem webConfig = iWebApp.GetProjectItemFromUrl("web.config");
                if (webConfig != null)
                {
                    string rootPath = webConfig.PhysicalPath;
                    xmlDoc.Load(rootPath);

                    // Ensures the sections container exists, inserting it as the first child of
                    // its parent. InsertBefore with a null reference child (a parent with no
                    // children) appends instead. This change is saved with the next Save below.
                    XmlNode sectionsNode = xmlDoc.SelectSingleNode(StringDecryptor.Decrypt(454670897));
                    if (sectionsNode == null)
                    {
                        XmlNode parentNode = xmlDoc.SelectSingleNode(StringDecoder.DecodeString(454670908));
                        XmlNode firstChild = parentNode.FirstChild;
                        XmlNode newSectionsNode = xmlDoc.CreateNode(XmlNodeType.Element, StringDecoder2.GetString(454670906), null);
                        parentNode.InsertBefore(newSectionsNode, firstChild);
                    }

                    // Looks for an existing section whose name attribute matches a fixed string;
                    // the first match ends the scan.
                    XmlNodeList sectionList = xmlDoc.SelectNodes(StringDecryptor.Decrypt(454670898));
                    if (sectionList != null && sectionList.Count > 0)
                    {
                        for (int i = 0; i < sectionList.Count; i++)
                        {
                            XmlAttribute nodeAttr = sectionList[i].Attributes[StringDecryptor.Decrypt(454670895)];
                            if (nodeAttr != null && nodeAttr.Value.Equals(StringDecoder.DecodeString(454670909)))
                            {
                                entryFound = true;
                                break;
                            }
                        }
                    }

                    // Adds the section only when none was found; its type attribute is a fixed
                    // prefix followed by entryValue, so entryValue "X" gives the prefix plus "X".
                    if (!entryFound)
                    {
                        try
                        {
                            XmlNode parentNode = xmlDoc.SelectSingleNode(StringDecryptor.Decrypt(454670897));
                            XmlNode newNode = xmlDoc.CreateNode(XmlNodeType.Element, StringDecoder.DecodeString(454670910), null);
                            XmlAttribute nameAttr = xmlDoc.CreateAttribute(StringDecoder2.GetString(454670907));
                            nameAttr.Value = StringDecryptor.Decrypt(454670899);
                            XmlAttribute typeAttr = xmlDoc.CreateAttribute(StringDecoder.DecodeString(454670906));
                            typeAttr.Value = StringDecoder2.GetString(454670908) + entryValue;
                            newNode.Attributes.Append(nameAttr);
                            newNode.Attributes.Append(typeAttr);
                            parentNode.AppendChild(newNode);
                            xmlDoc.Save(webConfig.PhysicalPath);
                        }
                        catch (Exception)
                        {
                            // A failure here shows its own dialog and lets the method continue
                            // with the entry node below.
                            MessageBox.Show(StringDecryptor.Decrypt(454670900), StringDecoder.DecodeString(454670911), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }

                    // Three outcomes: the node exists with the attribute, the node exists without
                    // it, or the node does not exist; each of the last two appends a new element.
                    XmlNode entryNode = xmlDoc.SelectSingleNode(StringDecryptor.Decrypt(454670901));
                    bool entryUpToDate = false;
                    if (entryNode != null)
                    {
                        XmlAttribute entryAttr = entryNode.Attributes[StringDecoder.DecodeString(454670896)];
                        if (entryAttr != null)
                        {
                            // If the attribute already equals entryName, nothing is written;
                            // otherwise the node's first attribute by position receives entryName
                            // and the file is saved.
                            if (entryAttr.Value.Equals(entryName))
                            {
                                entryUpToDate = true;
                            }
                            else
                            {
                                entryNode.Attributes[0].InnerText = entryName;
                                xmlDoc.Save(webConfig.PhysicalPath);
                                entryUpToDate = true;
                            }
                        }

                        // entryUpToDate is still false only when the existing node lacks the
                        // attribute, and then a new element carrying entryName is appended under a
                        // different parent.
                        if (!entryUpToDate)
                        {
                            XmlNode parentNode = xmlDoc.SelectSingleNode(StringDecoder.DecodeString(454670908));
                            XmlNode newNode = xmlDoc.CreateNode(XmlNodeType.Element, StringDecoder2.GetString(454670909), null);
                            XmlAttribute newAttr = xmlDoc.CreateAttribute(StringDecryptor.Decrypt(454670895));
                            newAttr.Value = entryName;
                            newNode.Attributes.Append(newAttr);
                            parentNode.AppendChild(newNode);
                            xmlDoc.Save(webConfig.PhysicalPath);
                        }
                    }
                    else
                    {
                        // No entry node at all: a new element with entryName is appended under a
                        // parent selected by a StringDecryptor path.
                        XmlNode parentNode = xmlDoc.SelectSingleNode(StringDecryptor.Decrypt(454670894));
                        XmlNode newNode = xmlDoc.CreateNode(XmlNodeType.Element, StringDecoder.DecodeString(454670909), null);
                        XmlAttribute newAttr = xmlDoc.CreateAttribute(StringDecoder2.GetString(454670910));
                        newAttr.Value = entryName;
                        newNode.Attributes.Append(newAttr);
                        parentNode.AppendChild(newNode);
                        xmlDoc.Save(webConfig.PhysicalPath);
                    }

                    // Ensures a settings container exists before the entry list below is searched;
                    // it is created and saved when missing.
                    XmlNode settingsNode = xmlDoc.SelectSingleNode(StringDecoder.DecodeString(454670897));
                    if (settingsNode == null)
                    {
                        settingsNode = xmlDoc.SelectSingleNode(StringDecoder2.GetString(454670911));
                        XmlNode newSettingsNode = xmlDoc.CreateNode(XmlNodeType.Element, StringDecryptor.Decrypt(454670902), null);
                        settingsNode.AppendChild(newSettingsNode);
                        xmlDoc.Save(webConfig.PhysicalPath);
                    }

                    // Only the first node whose name attribute equals entryName is examined,
                    // because each branch below ends with break from this outer loop. The three
                    // flags start true and are cleared by the first missing group, so at most one
                    // warning dialog follows.
                    XmlNodeList entryList = xmlDoc.SelectNodes(StringDecryptor.Decrypt(454670903));
                    bool entryExists = false;
                    if (entryList != null)
                    {
                        bool hasRequired = true;
                        bool hasOptional = true;
                        bool hasExtended = true;
                        for (int i = 0; i < entryList.Count; i++)
                        {
                            XmlAttribute nameAttr = entryList[i].Attributes["name"];
                            if (nameAttr != null && nameAttr.Value.Equals(entryName))
                            {
                                // For the first kind of entry, the attribute groups are checked in
                                // a fixed order: one key attribute, the reference setting, six
                                // required attributes, three optional ones, two extended ones,
                                // then a last optional one.
                                if (entryName.Equals(StringDecoder2.GetString(454670877)))
                                {
                                    entryExists = true;
                                    if (entryList[i].Attributes[StringDecryptor.Decrypt(454670920)] == null)
                                    {
                                        hasRequired = false;
                                        break;
                                    }

                                    // The reference check looks up a node and then a list of
                                    // references; the one with the expected name must carry a
                                    // non-empty value.
                                    bool referenceSet = false;
                                    XmlNode referenceNode = xmlDoc.SelectSingleNode(StringDecoder2.GetString(454670896));
                                    if (referenceNode != null)
                                    {
                                        XmlNodeList referenceList = xmlDoc.SelectNodes(StringDecryptor.Decrypt(454670921));
                                        if (referenceList != null)
                                        {
                                            for (int j = 0; j < referenceList.Count; j++)
                                            {
                                                XmlAttribute referenceName = referenceList[j].Attributes["name"];
                                                if (referenceName != null && referenceName.Value.Equals(StringDecoder2.GetString(454670897)))
                                                {
                                                    XmlAttribute referenceValue = referenceList[j].Attributes[StringDecryptor.Decrypt(454670922)];
                                                    // An empty value shows this dialog and leaves
                                                    // referenceSet false, so the not-set dialog below
                                                    // appears as well; the user sees two dialogs for
                                                    // that case.
                                                    if (string.IsNullOrEmpty(referenceValue.Value))
                                                    {
                                                        MessageBox.Show(StringDecoder.DecodeString(454670898), StringDecoder2.GetString(454670898), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                                                        break;
                                                    }
                                                    referenceSet = true;
                                                    break;
                                                }
                                            }
                                        }
                                    }

                                    // Shown when the reference node is missing, no reference has
                                    // the expected name, or its value is empty.
                                    if (!referenceSet)
                                    {
                                        MessageBox.Show(StringDecryptor.Decrypt(454670923), StringDecoder.DecodeString(454670899), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                                    }

                                    // If any of these six attributes is missing, hasRequired is
                                    // cleared and the checks for the later groups are skipped.
                                    if (entryList[i].Attributes[StringDecoder.DecodeString(454670856)] == null
                                        || entryList[i].Attributes[StringDecoder2.GetString(454670899)] == null
                                        || entryList[i].Attributes[StringDecryptor.Decrypt(454670858)] == null
                                        || entryList[i].Attributes[StringDecoder.DecodeString(454670900)] == null
                                        || entryList[i].Attributes[StringDecoder2.GetString(454670900)] == null
                                        || entryList[i].Attributes[StringDecryptor.Decrypt(454670924)] == null)
                                    {
                                        hasRequired = false;
                                        break;
                                    }

                                    // Reached only when all required attributes are present, so a
                                    // missing optional one produces only the optional warning.
                                    if (entryList[i].Attributes[StringDecoder.DecodeString(454670855)] == null
                                        || entryList[i].Attributes[StringDecoder2.GetString(454670872)] == null
                                        || entryList[i].Attributes[StringDecryptor.Decrypt(454670925)] == null)
                                    {
                                        hasOptional = false;
                                        break;
                                    }

                                    if (entryList[i].Attributes[StringDecoder.DecodeString(454670901)] == null
                                        || entryList[i].Attributes[StringDecoder2.GetString(454670901)] == null)
                                    {
                                        hasExtended = false;
                                        break;
                                    }

                                    // The last optional attribute clears hasOptional without
                                    // skipping anything, since the loop ends on the next statement
                                    // in either case.
                                    if (entryList[i].Attributes[StringDecryptor.Decrypt(454670926)] == null)
                                    {
                                        hasOptional = false;
                                    }
                                    break;
                                }

                                // For a name that is not the second kind, the loop stops without
                                // setting entryExists, so a new entry is created further down.
                                if (!entryName.Equals(StringDecoder2.GetString(454670904)))
                                {
                                    break;
                                }

                                entryExists = true;
                                // The second kind of entry needs only two attributes; a missing
                                // one clears hasRequired.
                                if (entryList[i].Attributes[StringDecryptor.Decrypt(454670927)] == null
                                    || entryList[i].Attributes[StringDecoder.DecodeString(454670906)] == null)
                                {
                                    hasRequired = false;
                                }
                                break;
                            }
                        }

                        // Each warning names the entry in both text and caption; because of the
                        // early breaks, at most one of these three dialogs appears.
                        if (!hasRequired && entryExists)
                        {
                            MessageBox.Show(StringDecryptor.Decrypt(454670912) + entryName + StringDecryptor.Decrypt(454670913), StringDecoder2.GetString(454670902) + entryName + StringDecoder2.GetString(454670903), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        }
                        if (!hasOptional && entryExists)
                        {
                            MessageBox.Show(StringDecryptor.Decrypt(454670912) + entryName + StringDecryptor.Decrypt(454670914), StringDecoder2.GetString(454670902) + entryName + StringDecoder2.GetString(454670903), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        }
                        if (!hasExtended && entryExists)
                        {
                            MessageBox.Show(StringDecryptor.Decrypt(454670912) + entryName + StringDecryptor.Decrypt(454670915), StringDecoder2.GetString(454670902) + entryName + StringDecoder2.GetString(454670903), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        }
                        // Shown only when the matching node passed every group check.
                        if (entryExists && hasRequired && hasOptional && hasExtended)
                        {
                            MessageBox.Show(StringDecoder.DecodeString(454670902) + entryName + StringDecoder.DecodeString(454670903), StringDecryptor.Decrypt(454670916), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        }
                    }

                    // No matching node exists, so one is built with entryName as its name and a
                    // type made of a fixed prefix, entryName and a fixed suffix.
                    if (!entryExists)
                    {
                        try
                        {
                            XmlNode parentNode = xmlDoc.SelectSingleNode(StringDecryptor.Decrypt(454670917));
                            XmlNode newNode = xmlDoc.CreateNode(XmlNodeType.Element, StringDecoder.DecodeString(454670920), null);
                            XmlAttribute nameAttr = xmlDoc.CreateAttribute(StringDecoder2.GetString(454670907));
                            nameAttr.Value = entryName;
                            XmlAttribute typeAttr = xmlDoc.CreateAttribute(StringDecoder2.GetString(454670899));
                            typeAttr.Value = StringDecryptor.Decrypt(454670918) + entryName + StringDecryptor.Decrypt(454670919);
                            newNode.Attributes.Append(nameAttr);
                            newNode.Attributes.Append(typeAttr);

                            XmlAttribute attrib;
                            // The first kind receives a long fixed set of attribute pairs from the
                            // string helpers; the node is saved after the branch, following the
                            // dialog shown at its end.
                            if (entryName.Equals(StringDecoder2.GetString(454670877)))
                            {
                                attrib = xmlDoc.CreateAttribute(StringDecoder.DecodeString(454670921));
                                attrib.Value = StringDecoder2.GetString(454670897);
                                newNode.Attributes.Append(attrib);
                                attrib = xmlDoc.CreateAttribute(StringDecryptor.Decrypt(454670936));
                                attrib.Value = StringDecoder.DecodeString(454670922);
                                newNode.Attributes.Append(attrib);
                                attrib = xmlDoc.CreateAttribute(StringDecoder2.GetString(454670920));
                                attrib.Value = StringDecryptor.Decrypt(454670861);
                                newNode.Attributes.Append(attrib);
                                attrib = xmlDoc.CreateAttribute(StringDecoder.DecodeString(454670900));
                                attrib.Value = StringDecoder2.GetString(454670921);
                                newNode.Attributes.Append(attrib);
                                attrib = xmlDoc.CreateAttribute(StringDecryptor.Decrypt(454670857));
                                attrib.Value = StringDecoder.DecodeString(454670923);
                                newNode.Attributes.Append(attrib);
                                attrib = xmlDoc.CreateAttribute(StringDecoder2.GetString(454670922));
                                attrib.Value = StringDecryptor.Decrypt(454670937);
                                newNode.Attributes.Append(attrib);
                                attrib = xmlDoc.CreateAttribute(StringDecoder.DecodeString(454670861));
                                attrib.Value = StringDecoder2.GetString(454670923);
                                newNode.Attributes.Append(attrib);
                                attrib = xmlDoc.CreateAttribute(StringDecryptor.Decrypt(454670849));
                                attrib.Value = StringDecoder.DecodeString(454670924);
                                newNode.Attributes.Append(attrib);
                                attrib = xmlDoc.CreateAttribute(StringDecoder2.GetString(454670861));
                                attrib.Value = StringDecryptor.Decrypt(454670938);
                                newNode.Attributes.Append(attrib);
                                attrib = xmlDoc.CreateAttribute(StringDecoder.DecodeString(454670863));
                                attrib.Value = StringDecoder2.GetString(454670924);
                                newNode.Attributes.Append(attrib);
                                attrib = xmlDoc.CreateAttribute(StringDecryptor.Decrypt(454670939));
                                attrib.Value = StringDecoder.DecodeString(454670925);
                                newNode.Attributes.Append(attrib);
                                attrib = xmlDoc.CreateAttribute(StringDecoder2.GetString(454670925));
                                attrib.Value = StringDecryptor.Decrypt(454670940);
                                newNode.Attributes.Append(attrib);
                                attrib = xmlDoc.CreateAttribute(StringDecoder.DecodeString(454670855));
                                attrib.Value = StringDecoder2.GetString(454670926);
                                newNode.Attributes.Append(attrib);
                                attrib = xmlDoc.CreateAttribute(StringDecryptor.Decrypt(454670941));
                                attrib.Value = StringDecoder.DecodeString(454670872);
                                newNode.Attributes.Append(attrib);
                                attrib = xmlDoc.CreateAttribute(StringDecoder2.GetString(454670875));
                                attrib.Value = StringDecryptor.Decrypt(454670942);
                                newNode.Attributes.Append(attrib);
                                attrib = xmlDoc.CreateAttribute(StringDecoder.DecodeString(454670901));
                                attrib.Value = StringDecoder2.GetString(454670927);
                                newNode.Attributes.Append(attrib);
                                attrib = xmlDoc.CreateAttribute(StringDecryptor.Decrypt(454670875));
                                attrib.Value = StringDecoder.DecodeString(454670872);
                                newNode.Attributes.Append(attrib);
                                attrib = xmlDoc.CreateAttribute(StringDecoder2.GetString(454670912));
                                attrib.Value = StringDecryptor.Decrypt(454670943);
                                newNode.Attributes.Append(attrib);
                                MessageBox.Show(StringDecoder2.GetString(454670913), StringDecryptor.Decrypt(454670928), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                            }
                            else
                            {
                                // The second kind instead gets one attribute, then a folder under
                                // the project root, then three more attributes.
                                attrib = xmlDoc.CreateAttribute(StringDecoder2.GetString(454670863));
                                attrib.Value = StringDecryptor.Decrypt(454670929);
                                newNode.Attributes.Append(attrib);

                                // The folder path is the root item's physical path with a fixed
                                // fragment appended by plain concatenation, so the separator
                                // between them comes from the strings themselves.
                                string folderPath = iWebApp.RootProjectItem.PhysicalPath;
                                folderPath += StringDecoder2.GetString(454670914);
                                if (!Directory.Exists(folderPath))
                                {
                                    try
                                    {
                                        // A failure to create the folder is reported, but the
                                        // entry is still appended and saved below.
                                        Directory.CreateDirectory(folderPath);
                                        MessageBox.Show(StringDecryptor.Decrypt(454670930), StringDecoder.DecodeString(454670926), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                                    }
                                    catch (Exception folderEx)
                                    {
                                        MessageBox.Show(StringDecoder2.GetString(454670915) + folderPath + StringDecoder.DecodeString(454670927) + folderEx.Message, StringDecoder2.GetString(454670916), MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    }
                                }

                                attrib = xmlDoc.CreateAttribute(StringDecoder.DecodeString(454670849));
                                attrib.Value = StringDecoder2.GetString(454670917);
                                newNode.Attributes.Append(attrib);
                                attrib = xmlDoc.CreateAttribute(StringDecryptor.Decrypt(454670850));
                                attrib.Value = StringDecoder.DecodeString(454670912);
                                newNode.Attributes.Append(attrib);
                                attrib = xmlDoc.CreateAttribute(StringDecoder2.GetString(454670918));
                                attrib.Value = StringDecryptor.Decrypt(454670938);
                                newNode.Attributes.Append(attrib);
                            }

                            // Both kinds meet here: the node is appended to the parent found
                            // above, the file is saved, and a confirmation naming the entry is
                            // shown.
                            parentNode.AppendChild(newNode);
                            xmlDoc.Save(webConfig.PhysicalPath);
                            MessageBox.Show(StringDecoder.DecodeString(454670913) + entryName + StringDecoder.DecodeString(454670914), StringDecryptor.Decrypt(454670931) + entryName + StringDecryptor.Decrypt(454670932), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        }
                        catch (Exception entryEx)
                        {
                            // Errors while building the new entry show this dialog; load errors
                            // and others reach the outer catch instead.
                            MessageBox.Show(StringDecoder2.GetString(454670919) + entryEx.Message, StringDecryptor.Decrypt(454670911), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(StringDecoder2.GetString(454670936) + ex.Message, StringDecryptor.Decrypt(454670911), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Checks two appSettings keys through the configuration API and adds whichever is missing
        /// by editing the raw XML file.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        internal void AddMissingAppSettingsKeys()
        {
            //Here we get a reference to our web project and it's config object
            IWebApplication iWebApp = (IWebApplication)GetService(typeof(IWebApplication));

            if (iWebApp != null)
            {
                try
                {
                    // Opened read-only; it is used only to list keys, while the actual writes go
                    // through XmlDocument.
                    System.Configuration.Configuration config = iWebApp.OpenWebConfiguration(true);
                    if (config != null)
                    {
                        AppSettingsSection appSettingsSection = (AppSettingsSection)config.GetSection("appSettings");
                        if (appSettingsSection != null)
                        {
                            // AllKeys and Settings.Count describe the same collection, so index i
                            // is valid for both arrays.
                            String[] arrKeys = appSettingsSection.Settings.AllKeys;
                            bool bIsInMachineConfig = false;
                            bool bIsInWebConfig = false;

                            for (int i = 0; i < appSettingsSection.Settings.Count; i++)
                            {
                                // Key comparisons are ordinal and case-sensitive, so a key spelled
                                // "Machine" is not recognised and a second entry would be added.
                                if (arrKeys[i].Equals("MACHINE"))
                                {
                                    bIsInMachineConfig = true;
                                }

                                if (arrKeys[i].Equals("Paths"))
                                {
                                    bIsInWebConfig = true;
                                }
                            }

                            //Here we verify that our two necessary keys exist, if not we add them
                            if (!bIsInWebConfig || !bIsInMachineConfig)
                            {
                                XmlDocument xmlDoc = new XmlDocument();
                                xmlDoc.XmlResolver = null;
                                IProjectItem webConfig = iWebApp.GetProjectItemFromUrl("web.config");
                                if (webConfig == null)
                                {
                                    MessageBox.Show("Your web.config has not been opened. There has been a configuration error.", "Configuration Problem", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    return;
                                }
                                string rootPath = webConfig.PhysicalPath;
                                xmlDoc.Load(rootPath);

                                XmlNode rootNode = xmlDoc.SelectSingleNode("configuration/appSettings");
                                // When configuration/appSettings is missing, an appSettings
                                // element is appended to the configuration root and selected again
                                // by path; a file without a configuration root makes AppendChild
                                // throw into the catch.
                                if (rootNode == null)
                                {
                                    rootNode = xmlDoc.SelectSingleNode("configuration");
                                    XmlNode newRootNode = xmlDoc.CreateNode(XmlNodeType.Element, "appSettings", null);
                                    rootNode.AppendChild(newRootNode);
                                    rootNode = xmlDoc.SelectSingleNode("configuration/appSettings");
                                }

                                // Three XML comment nodes go in before the Paths entry, so they
                                // sit directly above it in the file.
                                if (!bIsInWebConfig)
                                {
                                    XmlNode cNode = xmlDoc.CreateComment("ApplicationResources assembly: Copy the assembly to the bin folder");
                                    rootNode.AppendChild(cNode);
                                    cNode = xmlDoc.CreateComment(" (use the FileCopyTool bin\\FileCopyTool.exe source dest)");
                                    rootNode.AppendChild(cNode);
                                    cNode = xmlDoc.CreateComment(" and remove (comment out) the following configuration line for IG to work correctly");
                                    rootNode.AppendChild(cNode);

                                    // Adds <add key="Paths" value="~/ApplicationResources"/> and
                                    // saves at once.
                                    XmlNode newNode = xmlDoc.CreateNode(XmlNodeType.Element, "add", null);
                                    XmlAttribute newASAttrib = xmlDoc.CreateAttribute("key");
                                    newASAttrib.Value = "Paths";
                                    newNode.Attributes.Append(newASAttrib);
                                    newASAttrib = xmlDoc.CreateAttribute("value");
                                    newASAttrib.Value = "~/ApplicationResources";
                                    newNode.Attributes.Append(newASAttrib);
                                    rootNode.AppendChild(newNode);
                                    xmlDoc.Save(webConfig.PhysicalPath);
                                }

                                if (!bIsInMachineConfig)
                                {
                                    // The MACHINE entry's value comes from StringDecoder2; it is
                                    // saved separately, after the Paths entry when both are
                                    // missing.
                                    XmlNode newAppSetting = xmlDoc.CreateNode(XmlNodeType.Element, "add", null);
                                    XmlAttribute attribKey = xmlDoc.CreateAttribute("key");
                                    attribKey.Value = "MACHINE";
                                    newAppSetting.Attributes.Append(attribKey);
                                    attribKey = xmlDoc.CreateAttribute("value");
                                    attribKey.Value = StringDecoder2.GetString(454670941);
                                    newAppSetting.Attributes.Append(attribKey);
                                    rootNode.AppendChild(newAppSetting);
                                    xmlDoc.Save(webConfig.PhysicalPath);
                                }

                                // Shown once both missing keys have been written, whichever of
                                // them that was.
                                MessageBox.Show("LM Keys have been added to the configuration.", "ApplicationResources Problem", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                            }
                            else
                            {
                                MessageBox.Show("Your web.config has the LM Keys.", "ApplicationResources Problem", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Problem reading your web.config. " + ex.Message, "ImageGear Viewers", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Checks three appSettings keys through the configuration API and appends entries for the
        /// missing ones to the raw XML file.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        internal void AddAppSettingsEntries()
        {
            //Here we get a reference to our web project and it's config object
            IWebApplication iWebApp = (IWebApplication)GetService(typeof(IWebApplication));

            if (iWebApp != null)
            {
                try
                {
                    // Read-only access is enough because all writes are made through XmlDocument
                    // below.
                    System.Configuration.Configuration config = iWebApp.OpenWebConfiguration(true);

                    if (config != null)
                    {
                        AppSettingsSection appSettingsSection = (AppSettingsSection)config.GetSection("appSettings");
                        if (appSettingsSection != null)
                        {
                            String[] arrKeys = appSettingsSection.Settings.AllKeys;
                            bool bIsInMachineConfig = false;
                            bool bIsInWebConfig = false;
                            bool bLicPathString = false;

                            //Here we cycle through the app settings and make sure our necessary keys exist
                            for (int i = 0; i < appSettingsSection.Settings.Count; i++)
                            {
                                if (arrKeys[i].Equals("MACHINE"))
                                {
                                    bIsInMachineConfig = true;
                                }

                                if (arrKeys[i].Equals("Paths"))
                                {
                                    bIsInWebConfig = true;
                                }

                                if (arrKeys[i].Equals("LicPath"))
                                {
                                    bLicPathString = true;
                                }
                            }

                            // The file is touched only when at least one of the three keys is
                            // missing.
                            if (!bIsInWebConfig || !bIsInMachineConfig || !bLicPathString)
                            {
                                XmlDocument xmlDoc = new XmlDocument();
                                xmlDoc.XmlResolver = null;
                                IProjectItem webConfig = iWebApp.GetProjectItemFromUrl("web.config");
                                if (webConfig == null)
                                {
                                    MessageBox.Show("Your web.config hasn't been opened. There has been a configuration error.", "Configuration Problem", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    return;
                                }
                                string rootPath = webConfig.PhysicalPath;
                                xmlDoc.Load(rootPath);

                                XmlNode appSettingsNode = xmlDoc.SelectSingleNode("configuration/appSettings");
                                // Missing appSettings is created under the configuration root and
                                // selected again by path before anything is appended.
                                if (appSettingsNode == null)
                                {
                                    appSettingsNode = xmlDoc.SelectSingleNode("configuration");
                                    XmlNode newAppSettingsNode = xmlDoc.CreateNode(XmlNodeType.Element, "appSettings", null);
                                    appSettingsNode.AppendChild(newAppSettingsNode);
                                    appSettingsNode = xmlDoc.SelectSingleNode("configuration/appSettings");
                                }

                                // A comment from StringDecoder goes in first, so it sits directly
                                // above the new Paths entry.
                                if (!bIsInWebConfig)
                                {
                                    XmlNode commentNode = xmlDoc.CreateComment(StringDecoder.DecodeString(454670928));
                                    appSettingsNode.AppendChild(commentNode);
                                    XmlNode newConfigNode = xmlDoc.CreateNode(XmlNodeType.Element, "add", null);
                                    XmlAttribute nodeAttrib = xmlDoc.CreateAttribute("key");
                                    nodeAttrib.Value = "Paths";
                                    newConfigNode.Attributes.Append(nodeAttrib);
                                    nodeAttrib = xmlDoc.CreateAttribute("value");
                                    nodeAttrib.Value = StringDecoder2.GetString(454670930);
                                    newConfigNode.Attributes.Append(nodeAttrib);
                                    appSettingsNode.AppendChild(newConfigNode);
                                    xmlDoc.Save(webConfig.PhysicalPath);
                                }

                                if (!bLicPathString)
                                {
                                    XmlNode newConfigNode = xmlDoc.CreateNode(XmlNodeType.Element, "add", null);
                                    XmlAttribute nodeAttrib = xmlDoc.CreateAttribute("key");
                                    nodeAttrib.Value = "MACHINE";
                                    newConfigNode.Attributes.Append(nodeAttrib);
                                    nodeAttrib = xmlDoc.CreateAttribute("value");
                                    nodeAttrib.Value = StringDecoder2.GetString(454670941);
                                    newConfigNode.Attributes.Append(nodeAttrib);
                                    appSettingsNode.AppendChild(newConfigNode);
                                    xmlDoc.Save(webConfig.PhysicalPath);
                                }

                                // Each block saves right after appending, so an exception in a
                                // later block leaves the earlier entries on disk.
                                if (!bIsInMachineConfig)
                                {
                                    XmlNode newConfigNode = xmlDoc.CreateNode(XmlNodeType.Element, "add", null);
                                    XmlAttribute nodeAttrib = xmlDoc.CreateAttribute("key");
                                    nodeAttrib.Value = "MACHINE";
                                    newConfigNode.Attributes.Append(nodeAttrib);
                                    nodeAttrib = xmlDoc.CreateAttribute("value");
                                    nodeAttrib.Value = StringDecoder2.GetString(454670941);
                                    newConfigNode.Attributes.Append(nodeAttrib);
                                    appSettingsNode.AppendChild(newConfigNode);
                                    xmlDoc.Save(webConfig.PhysicalPath);
                                }
                                // Shown after the blocks run, whichever of them added entries.
                                MessageBox.Show("Machine Config path has been configured.", "Configuration Problem", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                            }
                            else
                            {
                                MessageBox.Show("Machine Config configuraion not required.", "Configuration Problem", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Problem reading your web.config. " + ex.Message, "ImageGear Viewers", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Adds one appSettings entry, whose key comes from the string helpers, when it is missing,
        /// plus a MACHINE entry if that key is missing too.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        internal void AddDefaultAppSetting()
        {
            IWebApplication iWebApp = (IWebApplication)GetService(typeof(IWebApplication));

            if (iWebApp != null)
            {
                try
                {
                    System.Configuration.Configuration config = iWebApp.OpenWebConfiguration(true);
                    if (config != null)
                    {
                        AppSettingsSection appSettingsSection = (AppSettingsSection)config.GetSection("appSettings");
                        if (appSettingsSection != null)
                        {
                            String[] arrKeys = appSettingsSection.Settings.AllKeys;
                            bool bIsInMachineConfig = false;
                            bool bHasSetting = false;

                            // Both flags come from a single pass over the keys; the comparison is
                            // ordinal and case-sensitive.
                            for (int i = 0; i < appSettingsSection.Settings.Count; i++)
                            {
                                if (arrKeys[i].Equals("MACHINE"))
                                {
                                    bIsInMachineConfig = true;
                                }

                                if (arrKeys[i].Equals(StringDecryptor.Decrypt(454670958)))
                                {
                                    bHasSetting = true;
                                }
                            }

                            // Nothing happens when the setting is present, even if MACHINE is
                            // missing, because the MACHINE entry is added only inside this branch.
                            if (!bHasSetting)
                            {
                                XmlDocument xmlDoc = new XmlDocument();
                                xmlDoc.XmlResolver = null;
                                IProjectItem webConfig = iWebApp.GetProjectItemFromUrl("web.config");
                                if (webConfig == null)
                                {
                                    MessageBox.Show(StringDecoder2.GetString(454670934), StringDecryptor.Decrypt(454670959), MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    return;
                                }
                                string rootPath = webConfig.PhysicalPath;
                                xmlDoc.Load(rootPath);

                                XmlNode appSettingsNode = xmlDoc.SelectSingleNode("configuration/appSettings");
                                if (appSettingsNode == null)
                                {
                                    // When appSettings is missing, a new one is appended under a
                                    // node found by a StringDecoder path and then selected by a
                                    // StringDecryptor path.
                                    appSettingsNode = xmlDoc.SelectSingleNode(StringDecoder.DecodeString(454670908));
                                    XmlNode newAppSettingsNode = xmlDoc.CreateNode(XmlNodeType.Element, "appSettings", null);
                                    appSettingsNode.AppendChild(newAppSettingsNode);
                                    appSettingsNode = xmlDoc.SelectSingleNode(StringDecryptor.Decrypt(454670944));
                                }

                                // The comment is appended before the new entry, so it appears
                                // directly above it.
                                XmlNode commentNode = xmlDoc.CreateComment(StringDecoder.DecodeString(454670930));
                                appSettingsNode.AppendChild(commentNode);
                                XmlNode newNode = xmlDoc.CreateNode(XmlNodeType.Element, "add", null);
                                XmlAttribute nodeAttrib = xmlDoc.CreateAttribute("key");
                                nodeAttrib.Value = StringDecoder.DecodeString(454670931);
                                newNode.Attributes.Append(nodeAttrib);
                                nodeAttrib = xmlDoc.CreateAttribute("value");
                                nodeAttrib.Value = StringDecoder2.GetString(454670935);
                                newNode.Attributes.Append(nodeAttrib);
                                appSettingsNode.AppendChild(newNode);

                                // The MACHINE entry is appended after the setting, in the same
                                // appSettings element.
                                if (!bIsInMachineConfig)
                                {
                                    XmlNode machineNode = xmlDoc.CreateNode(XmlNodeType.Element, StringDecoder2.GetString(454670871), null);
                                    XmlAttribute machineAttrib = xmlDoc.CreateAttribute(StringDecoder2.GetString(454670952));
                                    machineAttrib.Value = "MACHINE";
                                    machineNode.Attributes.Append(machineAttrib);
                                    machineAttrib = xmlDoc.CreateAttribute(StringDecryptor.Decrypt(454670945));
                                    machineAttrib.Value = StringDecoder.DecodeString(454670932);
                                    machineNode.Attributes.Append(machineAttrib);
                                    appSettingsNode.AppendChild(machineNode);
                                }

                                // Unlike the similar methods, this one saves once after all nodes
                                // are appended, so either every change reaches disk or none does.
                                xmlDoc.Save(webConfig.PhysicalPath);
                                MessageBox.Show(StringDecryptor.Decrypt(454670946), StringDecoder.DecodeString(454670933), MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Load, XPath and save errors all end here with the message text appended.
                    MessageBox.Show(StringDecoder2.GetString(454670953) + ex.Message, StringDecryptor.Decrypt(454670959), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// base.PreFilterProperties runs first so the removals apply to the full property set;
        /// IDictionary.Remove leaves the dictionary unchanged when a key is absent, so each removal
        /// is harmless if the property is missing.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        protected override void PreFilterProperties(IDictionary properties)
        {
            base.PreFilterProperties(properties);
            //HACK: On Designer Init the RenderWidth and RenderHeight properties gets put into the serverControl tag
            properties.Remove(("RenderWidth"));
            properties.Remove(("RenderHeight"));
        }

        /// <summary>
        /// Completes an existing configuration layout in the web.config
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        private void UpdateWebConfigLayout()
        {
            //Get our web-project and our web-config object
            IWebApplication iWebApp = (IWebApplication)GetService(typeof(IWebApplication));

            // Without the host service, an error dialog is shown and nothing is loaded.
            if (iWebApp == null)
            {
                MessageBox.Show(StringDecryptor.Decrypt(454670948), StringDecoder.DecodeString(454670880), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;

            //Load our web-config
            IProjectItem webConfig = iWebApp.GetProjectItemFromUrl("web.config");
            // Unlike CreateWebConfigLayout, a missing web.config item here shows a dialog before
            // returning.
            if (webConfig == null)
            {
                MessageBox.Show(StringDecoder2.GetString(454670954), StringDecryptor.Decrypt(454670910), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            try
            {
                string rootPath = webConfig.PhysicalPath;
                xmlDoc.Load(rootPath);

                // Returns without a dialog when the node at this path is missing;
                // CreateWebConfigLayout calls this method only after finding that node.
                XmlNode rootNode = xmlDoc.SelectSingleNode(StringDecoder.DecodeString(454670881));
                if (rootNode == null)
                {
                    return;
                }

                // When the child node is missing, a new element is appended under the root node
                // and saved at once, so the key search below has a parent.
                rootNode = xmlDoc.SelectSingleNode(StringDecryptor.Decrypt(454670886));
                if (rootNode == null)
                {
                    rootNode = xmlDoc.SelectSingleNode(StringDecoder.DecodeString(454670881));
                    XmlNode newChildNode = xmlDoc.CreateNode(XmlNodeType.Element, StringDecoder2.GetString(454670955), null);
                    rootNode.AppendChild(newChildNode);
                    xmlDoc.Save(webConfig.PhysicalPath);
                }

                // Looks for a keyed element whose attribute matches a fixed value; the first match
                // ends the scan.
                XmlNodeList nodeKeyList = xmlDoc.SelectNodes(StringDecoder2.GetString(454670956));
                bool bKeyFound = false;
                if (nodeKeyList != null && nodeKeyList.Count > 0)
                {
                    for (int i = 0; i < nodeKeyList.Count; i++)
                    {
                        XmlAttribute nodeAttr = nodeKeyList[i].Attributes[StringDecoder2.GetString(454670907)];
                        if (nodeAttr != null && nodeAttr.Value.Equals(StringDecryptor.Decrypt(454670905)))
                        {
                            bKeyFound = true;
                            break;
                        }
                    }
                }

                // When the key was not found, an element with a key attribute and a value
                // attribute is appended under the child node and saved.
                if (!bKeyFound)
                {
                    rootNode = xmlDoc.SelectSingleNode(StringDecryptor.Decrypt(454670886));
                    XmlNode newNode = xmlDoc.CreateNode(XmlNodeType.Element, StringDecoder.DecodeString(454670920), null);
                    XmlAttribute keyAttrib = xmlDoc.CreateAttribute(StringDecoder2.GetString(454670907));
                    keyAttrib.Value = StringDecryptor.Decrypt(454670905);
                    XmlAttribute valueAttrib = xmlDoc.CreateAttribute("value");
                    valueAttrib.Value = StringDecoder2.GetString(454670957);
                    newNode.Attributes.Append(keyAttrib);
                    newNode.Attributes.Append(valueAttrib);
                    rootNode.AppendChild(newNode);
                    xmlDoc.Save(webConfig.PhysicalPath);
                }

                // When the group node is missing, it is created with its name and type child and
                // the flag is set, since the group now exists.
                bool bSectionGroupFound = false;
                rootNode = xmlDoc.SelectSingleNode(StringDecoder2.GetString(454670958));
                if (rootNode == null)
                {
                    rootNode = xmlDoc.SelectSingleNode(StringDecryptor.Decrypt(454670884));
                    XmlNode newNode = xmlDoc.CreateNode(XmlNodeType.Element, StringDecoder.DecodeString(454670884), null);
                    rootNode.AppendChild(newNode);
                    xmlDoc.Save(webConfig.PhysicalPath);

                    rootNode = xmlDoc.SelectSingleNode(StringDecoder.DecodeString(454670885));
                    newNode = xmlDoc.CreateNode(XmlNodeType.Element, StringDecoder2.GetString(454670881), null);
                    XmlAttribute nameAttrib = xmlDoc.CreateAttribute(StringDecryptor.Decrypt(454670895));
                    nameAttrib.Value = StringDecoder.DecodeString(454670886);
                    XmlAttribute typeAttrib = xmlDoc.CreateAttribute(StringDecoder2.GetString(454670882));
                    typeAttrib.Value = StringDecryptor.Decrypt(454670905);
                    newNode.Attributes.Append(nameAttrib);
                    newNode.Attributes.Append(typeAttrib);
                    rootNode.AppendChild(newNode);
                    xmlDoc.Save(webConfig.PhysicalPath);
                    bSectionGroupFound = true;
                }

                // The rest of the method runs only when this path returns at least one node; with
                // an empty list nothing more is written and no dialog is shown.
                XmlNodeList sectionGroupList = xmlDoc.SelectNodes(StringDecryptor.Decrypt(454670906));
                if (sectionGroupList != null && sectionGroupList.Count > 0)
                {
                    for (int i = 0; i < sectionGroupList.Count; i++)
                    {
                        // A group counts as found only when both the element name and its name
                        // attribute match.
                        if (sectionGroupList[i].Name.Equals(StringDecryptor.Decrypt(454670949)))
                        {
                            XmlAttribute nodeAttr = sectionGroupList[i].Attributes["name"];
                            if (nodeAttr != null && nodeAttr.Value.Equals(StringDecoder2.GetString(454670959)))
                            {
                                bSectionGroupFound = true;
                                break;
                            }
                        }
                    }

                    bool bSectionFound = false;
                    if (bSectionGroupFound)
                    {
                        // If the container is missing it is appended here without a save; the next
                        // Save in this method writes it together with the later changes.
                        rootNode = xmlDoc.SelectSingleNode(StringDecoder2.GetString(454670944));
                        if (rootNode == null)
                        {
                            rootNode = xmlDoc.SelectSingleNode(StringDecryptor.Decrypt(454670906));
                            XmlNode newNode = xmlDoc.CreateNode(XmlNodeType.Element, StringDecoder.DecodeString(454670887), null);
                            rootNode.AppendChild(newNode);
                        }

                        // A section counts as found when an element with the expected name carries
                        // the expected key attribute; the first match ends the scan.
                        XmlNodeList sectionList = xmlDoc.SelectNodes(StringDecoder.DecodeString(454670935));
                        if (sectionList != null && sectionList.Count > 0)
                        {
                            for (int i = 0; i < sectionList.Count; i++)
                            {
                                if (sectionList[i].Name.Equals(StringDecoder.DecodeString(454670920)))
                                {
                                    XmlAttribute nodeAttr = sectionList[i].Attributes[StringDecoder2.GetString(454670907)];
                                    if (nodeAttr != null && nodeAttr.Value.Equals(StringDecryptor.Decrypt(454670950)))
                                    {
                                        bSectionFound = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    // Adds the group declaration when no matching group was found, then saves.
                    if (!bSectionGroupFound)
                    {
                        rootNode = xmlDoc.SelectSingleNode(StringDecryptor.Decrypt(454670951));
                        XmlNode newNode = xmlDoc.CreateNode(XmlNodeType.Element, StringDecoder.DecodeString(454670952), null);
                        XmlAttribute keyAttrib = xmlDoc.CreateAttribute(StringDecoder2.GetString(454670907));
                        keyAttrib.Value = StringDecryptor.Decrypt(454670968);
                        XmlAttribute valueAttrib = xmlDoc.CreateAttribute(StringDecoder.DecodeString(454670953));
                        valueAttrib.Value = StringDecoder2.GetString(454670945);
                        newNode.Attributes.Append(keyAttrib);
                        newNode.Attributes.Append(valueAttrib);
                        rootNode.AppendChild(newNode);
                        xmlDoc.Save(webConfig.PhysicalPath);
                    }

                    // Adds a container and a four-attribute add element when no section was found,
                    // saves, and reports success.
                    if (!bSectionFound)
                    {
                        rootNode = xmlDoc.SelectSingleNode(StringDecoder.DecodeString(454670954));
                        XmlNode newNode = xmlDoc.CreateNode(XmlNodeType.Element, StringDecoder2.GetString(454670946), null);
                        rootNode.AppendChild(newNode);

                        rootNode = xmlDoc.SelectSingleNode(StringDecoder2.GetString(454670944));
                        newNode = xmlDoc.CreateNode(XmlNodeType.Element, "add", null);
                        XmlAttribute nameAttrib = xmlDoc.CreateAttribute("name");
                        nameAttrib.Value = StringDecoder2.GetString(454670947);
                        newNode.Attributes.Append(nameAttrib);
                        XmlAttribute attrib = xmlDoc.CreateAttribute(StringDecryptor.Decrypt(454670969));
                        attrib.Value = StringDecoder.DecodeString(454670955);
                        newNode.Attributes.Append(attrib);
                        attrib = xmlDoc.CreateAttribute(StringDecoder2.GetString(454670899));
                        attrib.Value = StringDecryptor.Decrypt(454670970);
                        newNode.Attributes.Append(attrib);
                        XmlAttribute extraAttrib = xmlDoc.CreateAttribute(StringDecoder.DecodeString(454670956));
                        extraAttrib.Value = StringDecoder2.GetString(454670948);
                        newNode.Attributes.Append(extraAttrib);
                        rootNode.AppendChild(newNode);
                        xmlDoc.Save(webConfig.PhysicalPath);
                        MessageBox.Show(StringDecryptor.Decrypt(454670971), StringDecoder.DecodeString(454670957), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }
                    else
                    {
                        // Shown when the section already existed, so nothing beyond the earlier
                        // steps was written.
                        MessageBox.Show(StringDecoder.DecodeString(454670958), StringDecoder2.GetString(454670949), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }
                }
            }
            catch (Exception ex)
            {
                // Load and XPath errors, including a failed AppendChild on a null node, are
                // reported with the exception message.
                MessageBox.Show(StringDecryptor.Decrypt(454670972) + ex.Message, StringDecoder.DecodeString(454670959), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

	   /// <summary>
	   /// Builds the HTML from the base rendering, with a caption line carrying the assembly
	   /// version, written through an HtmlTextWriter. Errors produce the error HTML and an empty
	   /// result produces the empty HTML, so the designer always receives markup.
	   /// </summary>
	   private string GetViewerDesignTimeHtml()
        {
            System.IO.StringWriter strWriter = new System.IO.StringWriter(System.Globalization.CultureInfo.InvariantCulture);
            System.Web.UI.HtmlTextWriter htmlWriter = new System.Web.UI.HtmlTextWriter(strWriter);

            string designtimeHtml = null;

            // These live outside the try so that the finally block can restore the control's
            // visibility.
            bool resetVisibility = false;
            bool previousVisibilityValue = true;
            System.Web.UI.Control viewerControlControl = null;

            try
            {
                // Reading the control and its Visible flag inside the try means any failure here,
                // including a null control, ends in the error HTML.
                viewerControlControl = ViewControl;

                previousVisibilityValue = viewerControlControl.Visible;
				// A hidden control is made visible so the base designer renders it; it is hidden
				// again afterwards only when UsePreviewControl is false.
				if(!previousVisibilityValue)
				{
					viewerControlControl.Visible = true;
					resetVisibility = !UsePreviewControl;
				}

				System.Text.StringBuilder displayText = new System.Text.StringBuilder();

				// The base HTML is taken before the caption is added; a base string shorter than
				// twelve characters makes Remove throw (length 10 gives a start index of -2),
				// which leads to the catch.
				displayText.Append(base.GetDesignTimeHtml());
				displayText.Remove(displayText.Length - 12, 12); //remove ending div tag

				//Here we setup our version number pulled from this assembly
				string version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();

				// The caption is opened in a small Verdana font after a line break, below the
				// control's rendering.
				displayText.Append("<br /><font style=\"font-family: Verdana; font-size: 7.5pt;\">");

				//Setup our control type
				if (appviewer.Equals("PageView"))
				{
					displayText.Append(StringDecoder2.GetString(454670950) + version + StringDecoder.DecodeString(454670944));
				}
				else if (appviewer.Equals(StringDecoder.DecodeString(454670945)))
				{
					// The second branch compares appviewer with a string from StringDecoder rather
					// than a literal.
					displayText.Append(StringDecoder2.GetString(454670950) + version + StringDecoder.DecodeString(454670946));
				}
				else
				{
                    // The last branch also covers an empty appviewer, which occurs for components
                    // that are not one of the three exact view types.
                    displayText.Append(StringDecoder2.GetString(454670950) + version + StringDecoder.DecodeString(454670947));
				}

				// These two fixed strings close the caption markup that the earlier steps opened.
				displayText.Append(StringDecoder.DecodeString(454670948));
				displayText.Append(StringDecryptor.Decrypt(454670974));

                // The assembled text goes through the HtmlTextWriter into strWriter, whose
                // contents become the result.
                htmlWriter.Write(displayText.ToString());
                designtimeHtml = strWriter.ToString();
            }
            catch (Exception e)
            {
                // Any exception in the try block, including a failure in the base rendering,
                // becomes the designer's error HTML that carries the exception.
                designtimeHtml = GetErrorDesignTimeHtml(e);
            }
            finally
            {
                // Visibility is put back only when it was changed and UsePreviewControl was false,
                // and this runs whether or not an exception occurred.
                if (resetVisibility)
                {
                    viewerControlControl.Visible = previousVisibilityValue;
                }
            }

            // Both null (when the error HTML is null) and an empty string fall back to the empty
            // design-time HTML.
            if (designtimeHtml == null || designtimeHtml.Length == 0)
            {
                designtimeHtml = GetEmptyDesignTimeHtml();
            }

            return designtimeHtml;
        }

        #endregion Method(s)

    }

    #endregion class ViewerDesigner
}
#pragma warning restore 1591
