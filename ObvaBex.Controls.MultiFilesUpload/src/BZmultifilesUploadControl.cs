/*
 * Server side of a file upload form control that renders as a div. Every setting is a string
 * stored in the control's Attributes collection rather than in a field, so whatever is set is
 * emitted with the element's markup and read back the same way. CreateChildControls fills in
 * defaults for the watermark and the width, passes the association method through the helper, and
 * then builds either a design-time placeholder or an empty runtime container. RenderContents
 * writes only those children.
 */
using System;
using System.Web.UI;
using ObvaBex.Controls.MultiFilesUploadHelper;
using SourceCode.Forms.Controls.Web.SDK;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using SourceCode.Forms.Controls.Web.Shared;
using Panel = System.Web.UI.WebControls.Panel;
using LicensingHelper = Obvabex.Services.SmartK2Helper.LicensingHelper;

namespace ObvaBex.Controls.MultiFilesUpload;

[ControlTypeDefinition("ObvaBex.Controls.MultiFilesUpload.BZmultifilesUploadControlDefintion.xml")]
[ClientScript("ObvaBex.Controls.MultiFilesUpload.Scripts.BZmultifilesUploadControlScript.js")]
[ClientCss("ObvaBex.Controls.MultiFilesUpload.Styles.BZmultifilesUploadControlStyle.css")]
public class BZmultifilesUploadControl : BaseControl {
    /// <summary>
    /// The stylesheet named in ClientCss is also registered here, under the key stylecss, for
    /// design-time formatting.
    /// </summary>
    public BZmultifilesUploadControl() : base("div") {
        DesignFormattingPaths.Add("stylecss", "ObvaBex.Controls.MultiFilesUpload.Styles.BZmultifilesUploadControlStyle.css");
    }

    public string? AssociationMethod {
        get => Attributes["AssociationMethod"];
        set => Attributes["AssociationMethod"] = value;
    }

    public string? AssociationSO {
        get => Attributes["AssociationSO"];
        set => Attributes["AssociationSO"] = value;
    }

    public string? IdProperty {
        get => Attributes["IdProperty"];
        set => Attributes["IdProperty"] = value;
    }

    public string? FileNameProperty {
        get => Attributes["FileNameProperty"];
        set => Attributes["FileNameProperty"] = value;
    }

    public string? FileSizeProperty {
        get => Attributes["FileSizeProperty"];
        set => Attributes["FileSizeProperty"] = value;
    }

    public string? FileContentProperty {
        get => Attributes["FileContentProperty"];
        set => Attributes["FileContentProperty"] = value;
    }

    public string? GroupKeyProperty {
        get => Attributes["GroupKeyProperty"];
        set => Attributes["GroupKeyProperty"] = value;
    }

    public string? IsVisible {
        get => Attributes["DataSourceType"];
        set => Attributes["DataSourceType"] = value;
    }

    public string? WatermarkText {
        get => Attributes["WatermarkText"];
        set => Attributes["WatermarkText"] = value;
    }

    public string? Width {
        get => Attributes["Width"];
        set => Attributes["Width"] = value;
    }

    public string? FileLimit {
        get => Attributes["FileLimit"];
        set => Attributes["FileLimit"] = value;
    }

    public string? AllowedTypes {
        get => Attributes["AllowedTypes"];
        set => Attributes["AllowedTypes"] = value;
    }

    protected override void CreateChildControls() {
        EnsureChildControls();

        LicensingHelper.ReadAdditonalLicenseInformation();

        // Defaults are written back through the property setters, so an empty or missing watermark
        // becomes an attribute value rather than a local fallback. The design-time literal below
        // relies on this.
        if (string.IsNullOrEmpty(WatermarkText)) {
            WatermarkText = "Drop files here or click to upload";
        }

        // The stored attribute is replaced by the helper's return value. The helper gets the
        // current method value and the SmartObject name; the method value is null if the attribute
        // was never set, because the ! only silences the warning.
        AssociationMethod = BZmultifilesUploadHelper.ProtectMethod(AssociationMethod!, AssociationSO);

        if (string.IsNullOrEmpty(Width)) {
            Width = "100%";
        }

        // At design time each creation gets a fresh GUID as its ID. The output is a styled
        // placeholder panel followed by the watermark text, instead of the working container.
        if (State == ControlState.Designtime) {
            ID = Guid.NewGuid().ToString();

            var editContainer =
                new Panel { CssClass = "bzmultifilesupload-control-designtime" };

            Controls.Add(editContainer);
            Controls.Add(new LiteralControl(WatermarkText));
        }
        else {
            // Width is copied into an inline style. For example, Width "300px" gives style "width:
            // 300px", and an unset width gives "width: 100%" after the default above.
            Attributes.Add("style", "width: " + Width);
            var container =
                new Panel { CssClass = "container" };

            this.Controls.Add(container);
        }

        base.CreateChildControls();
    }

    /// <summary>
    /// Writes only the child controls inside the element; the client script builds the upload
    /// area.
    /// </summary>
    protected override void RenderContents(HtmlTextWriter writer) {
        RenderChildren(writer);
    }
}
