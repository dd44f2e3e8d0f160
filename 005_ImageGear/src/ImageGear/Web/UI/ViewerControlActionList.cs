/*
 * Supplies the smart-tag action list for a viewer component's designer, where each entry runs a
 * public handler that asks the ViewerDesigner to change project or web configuration. Each handler
 * does this only when no ASP.NET request context exists. GetSortedActionItems builds the entry
 * list once and caches it, and the constructor keeps the designer so the handlers can forward to
 * it. The handlers keep no state of their own; queries on the designer such as
 * IsHttpHandlerRegistered and HasProjectXmlEntry decide whether a step runs again.
 */
namespace ImageGear.Web.UI {
  [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
  public class ViewerControlActionList : System.ComponentModel.Design.DesignerActionList {

    /// <summary>
    /// Cache for the action entries: null until the first GetSortedActionItems call, then the same
    /// collection is returned on every later call.
    /// </summary>
    private System.ComponentModel.Design.DesignerActionItemCollection actionItems;
    /// <summary>
    /// The designer that every handler forwards its configuration work to.
    /// </summary>
    private ViewerDesigner designer;


    /// <summary>
    /// The base list is bound to the designer's component, so a null parent throws before the body
    /// runs.
    /// </summary>
    public ViewerControlActionList(ViewerDesigner parent) : base(parent.Component) {
      this.designer = parent;
    }

    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public override System.ComponentModel.Design.DesignerActionItemCollection GetSortedActionItems()
    {
      // The entries are built only once, so changes to their text after the first call will not
      // appear until a new list instance is created.
      if (actionItems == null) {
        actionItems = new System.ComponentModel.Design.DesignerActionItemCollection();
        // Each entry names its handler by string and is resolved by reflection at run time, so
        // renaming a handler breaks the entry without a compile error; the final true also shows
        // it as a designer verb.
        actionItems.Add(new System.ComponentModel.Design.DesignerActionMethodItem(this, "OnPreII7Config", "Prepare config for non IIS7 platform", true));
        actionItems.Add(new System.ComponentModel.Design.DesignerActionMethodItem(this, "OnII7IntegratedAppPool", "Use integrated Application Pool mode", true));
        actionItems.Add(new System.ComponentModel.Design.DesignerActionMethodItem(this, "OnConfigDefaultFileProvider", "Set ImageBlaster File as default collector", true));
        actionItems.Add(new System.ComponentModel.Design.DesignerActionMethodItem(this, "OnConfigDefaultSqlProvider", "Set ImageBlaster SQL as default collector table", true));
        actionItems.Add(new System.ComponentModel.Design.DesignerActionMethodItem(this, "OnConfigDefaultErrorLog", "Set ErrorLogs to output in C:\\ErrorLogs", true));
        actionItems.Add(new System.ComponentModel.Design.DesignerActionMethodItem(this, "OnConfigurationDrarivanImageGearComponent", "Add Drarivan ImageGear for .NET BitmapImager", true));
      }
      return actionItems;
    }

    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public void OnPreII7Config() {
      // HttpContext.Current is null outside an ASP.NET request, so this work runs only at design
      // time and does nothing when called during a live request.
      if (System.Web.HttpContext.Current == null) {
        // A second invocation, once the handler is registered, only shows the notice and does not
        // register again.
        if (!this.designer.IsHttpHandlerRegistered()) {
          this.designer.RegisterHttpHandler();
        } else {
          System.Windows.Forms.MessageBox.Show("Configuration prepared for non IIS7 Platform, do this once only, then set Application Pool to .NET 4.0 Classic", "Application Pool Warning", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk, System.Windows.Forms.MessageBoxDefaultButton.Button1);
        }
      }
    }

    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public void OnII7IntegratedAppPool() {
      if (System.Web.HttpContext.Current == null) {
        // When the project entry already exists, only the warning is shown and no layout is
        // created.
        if (this.designer.HasProjectXmlEntry()) {
          System.Windows.Forms.MessageBox.Show("Application Pool configured for AppPoolIdentity identity, function may be unreliable, it is recomended that you configure your Application Pool with a named account", "Application Pool Warning", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk, System.Windows.Forms.MessageBoxDefaultButton.Button1);
        } else {
          System.Windows.Forms.MessageBox.Show("You MUST configure your Application Pool to .NET v4.0!  In IIS, right click the Application Pool assigned to this website and select Basic Settings.  In the dialog select the .NET 4.0 framework, ensure the pipeline is set to Integrated, then click Ok.", "Application Pool Warning", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk, System.Windows.Forms.MessageBoxDefaultButton.Button1);
          // MessageBox.Show is modal, so the layout is created only after the user closes the
          // dialog.
          this.designer.CreateProjectXmlLayout();
        }
      }
    }

    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public void OnConfigDefaultFileProvider() {
      if (System.Web.HttpContext.Current == null) {
        // The file and SQL handlers differ only in the pair of names they pass to
        // AddOrUpdateXmlEntry.
        this.designer.AddOrUpdateXmlEntry("ImageBlasterFile", "ImageGearCollectorRules");
      }
    }

    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public void OnConfigDefaultSqlProvider() {
      if (System.Web.HttpContext.Current == null) {
        this.designer.AddOrUpdateXmlEntry("ImageBlasterSql", "ImageGearCollectorRulesTable");
      }
    }

    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public void OnConfigDefaultErrorLog() {
      if (System.Web.HttpContext.Current == null) {
        this.designer.CreateWebConfigLayout();
      }
    }

    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public void OnConfigurationDrarivanImageGearComponent() {
      if (System.Web.HttpContext.Current == null) {
        this.designer.AddMissingAppSettingsKeys();
      }
    }

    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public void OnConfigurationDrarivanImageGearPdfComponent() {
      // Follows the same design-time guard as the other handlers and forwards to a single designer
      // call.
      if (System.Web.HttpContext.Current == null) {
        this.designer.AddAppSettingsEntries();
      }
    }

    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public void OnConfigurationDrarivanImagXpress() {
      if (System.Web.HttpContext.Current == null) {
        this.designer.AddDefaultAppSetting();
      }
    }
  }
}
